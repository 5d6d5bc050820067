/*
 * Stores a new four-digit PIN after it is typed twice, then subscribes for notifications and opens
 * the main page. FieldChanged enables Set once both entries hold text. Set, or Done on the second
 * entry, runs the checks in order: both filled, length four, entries equal. The first check that
 * fails shows its alert and stops.
 */
using System;
using Acr.UserDialogs;
using LearningDiary.Resources;
using Xamarin.Forms;

namespace LearningDiary
{
    /// <summary>
    /// After sign-in: the new four-digit PIN is entered twice, stored in Settings.PINCode, and the
    /// main page opens.
    /// </summary>
    public partial class SetPinCodePage : LearningDiaryBasePage
    {
        public SetPinCodePage()
        {
            InitializeComponent();

            // A single space as the back title makes pages pushed on top show a back button with
            // no text.
            NavigationPage.SetBackButtonTitle(this, " ");
            TitleLabel.Text = AppResources.PinCode;

            NewPinEntry.ReturnType = ReturnType.Next;
            NewPinEntry.Completed += delegate { ConfirmNewPinEntry.Focus(); };

            ConfirmNewPinEntry.ReturnType = ReturnType.Done;
            // Done submits only when Set is enabled, so it takes the same path as tapping Set.
            ConfirmNewPinEntry.Completed += delegate
            {
                if (SetButton.IsEnabled)
                {
                    SetButtonClicked(SetButton, new EventArgs());
                }
            };
        }

        async void SetButtonClicked(object sender, EventArgs args)
        {
            // Whitespace-only text passes FieldChanged's non-empty check and so can enable Set,
            // but it is rejected here.
            if (string.IsNullOrWhiteSpace(NewPinEntry.Text) || string.IsNullOrWhiteSpace(ConfirmNewPinEntry.Text))
            {
                UserDialogs.Instance.Alert(AppResources.FillAllFields, AppResources.ValidationError, AppResources.Ok);
                return;
            }

            // Only the first entry's length is checked. The equality check below makes the
            // confirmation the same length. For example, "12345" stops here.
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

            var settings = DatabaseManager.GetSettings();
            settings.PINCode = NewPinEntry.Text;
            DatabaseManager.SaveSettings(settings);

            // The subscription is awaited before the main page replaces this one.
            await NetHttp.Instance.SubscribeForNotification();

            App.ShowMainPage();
        }

        /// <summary>
        /// Set is enabled once both entries hold text; the checks above say what is wrong.
        /// </summary>
        void FieldChanged(object sender, TextChangedEventArgs e)
        {
            SetButton.IsEnabled = !string.IsNullOrEmpty(NewPinEntry.Text) && !string.IsNullOrEmpty(ConfirmNewPinEntry.Text);
        }
    }
}
