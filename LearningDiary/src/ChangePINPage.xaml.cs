/*
 * Lets the user replace the PIN kept in the stored settings. The three entries pass focus forward
 * when return is pressed, and FieldChanged sets SetButton's enabled state from ValidateForm after
 * each text change. SetButtonClicked checks the fields again, compares the existing entry with the
 * saved PINCode, checks the new PIN's length and its confirmation, and then saves the settings and
 * closes the page. Each failed check shows an alert and leaves the page open.
 */
using System;
using Acr.UserDialogs;
using LearningDiary.Resources;
using Xamarin.Forms;

namespace LearningDiary
{
	public partial class ChangePINPage : LearningDiaryBasePage
	{
		public ChangePINPage()
		{
			InitializeComponent();

            Title = AppResources.ChangePinCode;
            TitleLabel.Text = AppResources.ChangePinCode;

            SubTitle.Text = ">" + AppResources.MyPreferences + " > " + AppResources.PinCode;

            BindingContext = new MyPreferencesViewModel();

            ExistingPinEntry.ReturnType = ReturnType.Next;
            ExistingPinEntry.Completed += delegate { NewPinEntry.Focus(); };

            NewPinEntry.ReturnType = ReturnType.Next;
            NewPinEntry.Completed += delegate { ConfirmNewPinEntry.Focus(); };

            ConfirmNewPinEntry.ReturnType = ReturnType.Done;
            // Pressing Done on the last entry submits only while the button is enabled, so the
            // keyboard goes through the same ValidateForm gate as a tap.
            ConfirmNewPinEntry.Completed += delegate
            {
                if (SetButton.IsEnabled)
                {
                    SetButtonClicked(SetButton, new EventArgs());
                }
            };

            // On Windows the custom title bar is hidden and its grid row is collapsed to zero
            // height.
            if (Device.OS == TargetPlatform.Windows)
            {
                TitleBar.IsVisible = false;
                ContentGrid.RowDefinitions[0].Height = new GridLength(0);
            }

        }

        async void BackButton_Clicked(object sender, EventArgs args)
        {
            await Navigation.PopAsync();
        }

        async void SetButtonClicked(object sender, EventArgs args)
        {
            // The confirm entry is not tested for blank here, but the comparison at the mismatch
            // check still catches an empty one.
            if (string.IsNullOrWhiteSpace(ExistingPinEntry.Text) || string.IsNullOrWhiteSpace(NewPinEntry.Text))
            {
                await DisplayAlert(AppResources.ValidationError, AppResources.FillAllFields, AppResources.Ok);
                return;
            }

            var settings = DatabaseManager.GetSettings();
            // With no stored settings, the existing PIN is checked against a new Settings object's
            // PINCode.
            if (settings == null)
                settings = new Settings();

            // This is an exact string match, so " 1234" does not match "1234".
            if (ExistingPinEntry.Text != settings.PINCode)
            {
                UserDialogs.Instance.Alert(AppResources.TryPinMatchWithExisting, AppResources.ValidationError, AppResources.Ok);
                return;
            }

            // Length counts characters, not digits, so "ab12" passes this check.
            if (NewPinEntry.Text.Length != 4)
            {
                UserDialogs.Instance.Alert(AppResources.PinFourLimit, AppResources.ValidationError, AppResources.Ok);
                return;
            }

            if (NewPinEntry.Text != ConfirmNewPinEntry.Text)
            {
                UserDialogs.Instance.Alert(AppResources.NotMatchPin, AppResources.ValidationError, AppResources.Ok);
                return;
            }

            settings.PINCode = NewPinEntry.Text;
            DatabaseManager.SaveSettings(settings);
            await DisplayAlert(AppResources.PinCode, AppResources.PinChanged, AppResources.Ok);
            await Navigation.PopAsync();
        }

        bool ValidateForm()
        {
            if (string.IsNullOrWhiteSpace(ExistingPinEntry.Text) ||
                    string.IsNullOrWhiteSpace(NewPinEntry.Text) ||
                        string.IsNullOrWhiteSpace(ConfirmNewPinEntry.Text))
            {
                return false;
            }

            // Example: "1234", "5678", "5678" gives true, while a confirm value of "567" gives
            // false.
            if (ExistingPinEntry.Text.Length != 4 || NewPinEntry.Text.Length != 4 ||
                    ConfirmNewPinEntry.Text.Length != 4 || NewPinEntry.Text != ConfirmNewPinEntry.Text)
            {
                return false;
            }
            return true;
        }

        void FieldChanged(object sender, TextChangedEventArgs e)
        {
            SetButton.IsEnabled = ValidateForm();
        }
    }
}
