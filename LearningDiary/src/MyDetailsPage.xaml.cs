/*
 * Lets the user edit their title, names, email and app language, and posts the result to the
 * server's profile endpoint. The constructor fills the pickers and entries from the stored user
 * info and settings. It chains the keyboard Return key from field to field and on into saving, and
 * shows the save controls only when a connection exists. Saving validates the form, serializes a
 * UserBaseModel to JSON and posts it. On success it writes the values back to the local user info
 * and settings, switches culture if the language changed, and then goes to sign-in, reloads
 * preferences or goes back.
 */
using System;
using System.Globalization;
using LearningDiary.Resources;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace LearningDiary
{
	public partial class MyDetailsPage : LearningDiaryBasePage
	{

		/// <summary>
		/// Email as loaded from the stored user; saving compares against it to decide whether
		/// confirmation is required and whether to force a new sign-in, and it stays null when no
		/// user info is stored.
		/// </summary>
		private readonly string _email;
		public MyDetailsPage()
		{
            InitializeComponent ();
            Title = AppResources.MyDetails;
            TitleLabel.Text = AppResources.MyDetails;
            SubTitle.Text = "> " + AppResources.MyPreferences + " > " + AppResources.MyDetails;
			var viewmodel = new MyPreferencesViewModel();
			BindingContext = viewmodel;
            var settings = DatabaseManager.GetSettings();
			// A manual counter is kept because the loop is a foreach; the first item whose
			// LanguageCode equals the view model's default language is selected, and if none
			// matches SelectedIndex is left untouched.
			int i = 0;
			foreach (LanguageInfo item in LanguagePicker.ItemsSource)
			{
                if (item.LanguageCode == viewmodel.DefaultLanguage.LanguageCode)
				{
                    LanguagePicker.SelectedIndex = i;
                    break;
				}
                i++;
			}
            var userModel = DatabaseManager.GetUserInfo();
            if (userModel != null)
            {
                for (int j = 0; j < TitlePicker.Items.Count; j++)
                {
                    // The stored user's title wins and settings.UserTitle is used only when it is
                    // null; matching is exact string equality, so an unknown title leaves nothing
                    // selected and ValidateForm will then fail.
                    if (TitlePicker.Items[j] == (userModel.Title ?? settings.UserTitle))
                    {
                        TitlePicker.SelectedIndex = j;
                        break;
                    }
                }

                FirstnameEntry.Text = userModel.FirstName;
				LastnameEntry.Text = userModel.LastName;
				EmailEntry.Text = userModel.EmailAddress;
				_email = userModel.EmailAddress;
            }

			// Each entry's Completed moves focus to the next field, and Done on the confirm field
			// runs the same save handler as the button.
			FirstnameEntry.ReturnType = ReturnType.Next;
			FirstnameEntry.Completed += (s, e) => LastnameEntry.Focus();
			LastnameEntry.ReturnType = ReturnType.Next;
			LastnameEntry.Completed += (s, e) => EmailEntry.Focus();
			EmailEntry.ReturnType = ReturnType.Next;
			EmailEntry.Completed += (s, e) => ConfirmEmailEntry.Focus();
			ConfirmEmailEntry.ReturnType = ReturnType.Done;
			ConfirmEmailEntry.Completed += (s, e) => SaveButtonClicked(this, new EventArgs());

            // Connectivity is read once here, so the save controls do not reappear if the
            // connection returns while the page is open.
            bool isConnected = App.IsConnected();
			SavePanel.IsVisible = isConnected;
			// On Windows the custom title bar is hidden and its grid row collapsed to zero height,
			// and a separate Windows save button follows the save panel's visibility.
			if (Device.OS == TargetPlatform.Windows)
            {
				TitleBar.IsVisible = false;
                ContentGrid.RowDefinitions[0].Height = 0;
				WindowsSaveButton.IsVisible = SavePanel.IsVisible;
            }
			if (Device.OS != TargetPlatform.iOS)
			{
				TitlePicker.SelectedIndexChanged += TitlePicker_SelectedIndexChanged;
			}
		}
        void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        void TitlePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            FirstnameEntry.Focus();
        }
        /// <summary>
        /// The confirm field and the language are not checked here; the email match is handled in
        /// the save handler.
        /// </summary>
        bool ValidateForm()
		{
            return !string.IsNullOrWhiteSpace(FirstnameEntry.Text) && 
                   !string.IsNullOrWhiteSpace(LastnameEntry.Text) &&
                   TitlePicker.SelectedIndex >= 0 &&
                   !string.IsNullOrWhiteSpace(EmailEntry.Text);
		}

        async void BackButton_Clicked(object sender, System.EventArgs args)
        {
            await Navigation.PopAsync();
        }
        private MyPreferencesViewModel PreferenceModel => BindingContext as MyPreferencesViewModel;
        async void SaveButtonClicked(object sender, System.EventArgs args)
        {
            // Confirmation is only enforced when the email differs from the loaded one; if the
            // email is unchanged, whatever is in the confirm field is ignored.
            if (!ValidateForm())
            {
				await DisplayAlert(AppResources.ValidationError, AppResources.FillAllFields, AppResources.Ok);
            }
            else if (_email != EmailEntry.Text && EmailEntry.Text != ConfirmEmailEntry.Text)
            {
				await DisplayAlert(AppResources.ValidationError, AppResources.NotMatchEmail, AppResources.Ok);
            }
            else
            {
                var settings = DatabaseManager.GetSettings();
                // The fallbacks give an empty title and the default LanguageCodes value when
                // nothing is picked.
                var model = new UserBaseModel
                {
                    Title = TitlePicker.SelectedIndex == -1 ? "" : TitlePicker.Items[TitlePicker.SelectedIndex],
                    FirstName = FirstnameEntry.Text,
                    LastName = LastnameEntry.Text,
					EmailAddress = EmailEntry.Text,
					LanguageCode = LanguagePicker.SelectedIndex == -1 ? default(LanguageCodes) : (LanguagePicker.ItemsSource[LanguagePicker.SelectedIndex] as LanguageInfo)?.LanguageCode ?? default(LanguageCodes)
                };
				// Every path after this hides the loading dialog before showing an alert, both
				// after the response and in the catch.
				Acr.UserDialogs.UserDialogs.Instance.ShowLoading(AppResources.UpdateProfile);
				var json = JsonConvert.SerializeObject(model);
                try
                {
                    // A server-side failure is recognized only by an "error" key in the response;
                    // thrown exceptions get the same generic alert below.
                    var response = await NetHttp.Instance.CallPost("/profile", json);
					Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    if (response.ContainsKey("error"))
                    {
                        await DisplayAlert(AppResources.Failed, AppResources.AnErrorOccurred, AppResources.Ok);
                    }
                    else
                    {
						// Settings change in memory here but are persisted only by SaveSettings
						// further down, so the language update is written in the same save.
						settings.UserFirstName = model.FirstName;
						settings.UserLastName = model.LastName;
						settings.UserTitle = model.Title;
                        var userModel = DatabaseManager.GetUserInfo();
                        if (userModel != null)
                        {
                            userModel.FirstName = model.FirstName;
                            userModel.LastName = model.LastName;
                            userModel.EmailAddress = model.EmailAddress;
                            userModel.Title = model.Title;
                            DatabaseManager.SaveUserInfo(userModel);

                        }
                        bool emailChanged = EmailEntry.Text != _email;
                        var viewModel = BindingContext as MyPreferencesViewModel;
						// Compares the stored language name with the picked item's LanguageName,
						// while the constructor matched on LanguageCode; both fields must stay
						// consistent for this check to hold. With no language picked it is unchanged.
						var languageChanged = LanguagePicker.SelectedIndex != -1 && settings.DefaultLanguage != (LanguagePicker.ItemsSource[LanguagePicker.SelectedIndex] as LanguageInfo).LanguageName;
                        if (languageChanged)
						{
							viewModel.DefaultLanguage = LanguagePicker.ItemsSource[LanguagePicker.SelectedIndex] as LanguageInfo;
							settings.DefaultLanguage = viewModel.DefaultLanguage.LanguageName;
							// The stored LanguageName is used as the culture name; the culture is
							// applied to the translation extension, thread defaults, resource
							// lookup and the platform locale.
							var cultureInfo = new CultureInfo(settings.DefaultLanguage);
							TranslateExtension.CurrentCulture = cultureInfo;
							CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
							CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
							AppResources.Culture = cultureInfo; 
							DependencyService.Get<ILocalize>().SetLocale(settings.DefaultLanguage);
						}    
                        DatabaseManager.SaveSettings(settings);
                        await DisplayAlert(AppResources.MyDetails, AppResources.DetailSettingsChanged, AppResources.Ok);
                        //redirect to login page
                        if (emailChanged)
                        {
                            // An email change takes priority and replaces the whole main page with
                            // sign-in in a fresh navigation stack.
                            Application.Current.MainPage = new NavigationPage(new SignInPage());
                        }
                        else if (languageChanged)
                        {
							// A language change reopens the preferences page through the root
							// page's menu navigation instead of popping back.
							App.rootPage.NavigateTo(new MenuModel{ IconName = "cogwheel.png", TargetType = typeof(MyPreferencesPage), Name = AppResources.MyPreferences });
                        }
						else
						{
							await Navigation.PopAsync();
						}
                    }
                }
                catch (Exception e)
                {
					Acr.UserDialogs.UserDialogs.Instance.HideLoading();
					await DisplayAlert(AppResources.Failed, AppResources.AnErrorOccurred, AppResources.Ok);
                }
			}
		}
	}
}
