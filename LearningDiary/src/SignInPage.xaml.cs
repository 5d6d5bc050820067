/*
 * Signs a user in by clearing local data, getting a token from the entered credentials, reading
 * the profile from "/login" and saving it into Settings and the user record. It then loads login
 * data, reads the notification setting and opens SetPinCodePage, or shows an alert instead. Both
 * the button and the password keyboard's Go key lead into SignInButtonClicked, and
 * Entry_TextChanged decides when the button is enabled.
 */
using System;

using Xamarin.Forms;
using LearningDiary.Resources;
using Acr.UserDialogs;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace LearningDiary
{
    public partial class SignInPage : LearningDiaryBasePage
    {
        #region Constructors
        public SignInPage()
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, " ");

            Username.ReturnType = ReturnType.Next;
            // The Next key on the user name moves focus to the password. Go on the password only
            // signs in while the button is enabled, so the keyboard obeys the same rule as a tap.
            Username.Completed += (s, e) =>
            {
                Password.Focus();
            };
            Password.ReturnType = ReturnType.Go;
            Password.Completed += (s, e) =>
            {
                if (SignInButton.IsEnabled)
                {
                    SignInButtonClicked(SignInButton, new EventArgs());
                }
            };
        }
        #endregion

        #region Methods

        #region Event Handlers
        void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Both fields only need to be non-empty here, so a user name of "   " enables the
            // button. The handler then rejects it with its stricter whitespace check.
            SignInButton.IsEnabled = !string.IsNullOrEmpty(Username.Text) && !string.IsNullOrEmpty(Password.Text);
        }


        protected  override void OnAppearing()
        {
            base.OnAppearing();
        }
        #endregion

        #region Buttons Event Handlers

        async void SignInButtonClicked(object sender, EventArgs args)
        {

            try
            {
                var netHttp = NetHttp.Instance;
                if (string.IsNullOrWhiteSpace(Username.Text) || string.IsNullOrEmpty(Password.Text))
                {
                    // Missing user or password
                    UserDialogs.Instance.Alert(AppResources.FillAllFields, AppResources.ValidationError, AppResources.Ok);
                    return;
                }

                //DELETE OLD DATA
                DatabaseManager.DeleteAllParents();
                DatabaseManager.DeleteAllBranches();
                DatabaseManager.DeleteAllPupils();
                PortfolioViewModel.Instance.ObservationList.Clear();
                PortfolioViewModel.Instance.UnsentObservations.Clear();
                PortfolioViewModel.Instance.SelectedChildren.Clear();
                PortfolioViewModel.Instance.SelectedMedias.Clear();



                // Every exit after this point hides the indicator: at the success path, at the
                // failed-token path and in the catch block.
                App.showActivity(AppResources.WaitSigning);
                var result = await netHttp.GetToken(Username.Text, Password.Text);

                if (result)
                {
                    // The response holds either an "error" entry, used as the alert text, or a
                    // "data" entry holding a JSON object string.
                    Dictionary<string, dynamic> response = await netHttp.CallGet("/login");

                    string errorMessage = "";
                    if (response.ContainsKey("error"))
                    {
                        errorMessage = response["error"] as string;
                    }
                    else
                    {
                        var obj = JObject.Parse(response["data"] as string);

                        // Stored settings are reused when present, so fields not set here, such as
                        // earlier notification flags, carry over.
                        var settings = DatabaseManager.GetSettings();
                        if (settings ==null)
                        {
                            settings = new Settings();
                        }
                        // An absent key yields null and ToString throws. The catch block then
                        // shows the exception.
                        settings.UserGUID = obj["UserGUID"].ToString();
                        settings.UserFirstName = obj["UserFirstName"].ToString();
                        settings.UserLastName = obj["UserLastName"].ToString();
                        settings.UserTitle = obj["UserTitle"].ToString();

                        var user = DatabaseManager.GetUserInfo();
                        if (user == null)
                            user = new UserModel();
                        user.FirstName = settings.UserFirstName;
                        user.LastName = settings.UserLastName;
                        // The typed user name is stored as the email address.
                        user.EmailAddress = Username.Text;
                        user.Title = settings.UserTitle;
                        
                        DatabaseManager.SaveUserInfo(user);

                        // An empty string means the data loaded. Only then are notification flags
                        // fetched, and an "error" reply keeps the old flags.
                        errorMessage = await DatabaseManager.LoadLoginDatasFromServer();
                        if (String.IsNullOrEmpty(errorMessage))
                        {
                            Dictionary<string, dynamic> responseNotification = await netHttp.CallGet("notificationsetting", null);
                            if (!responseNotification.ContainsKey("error"))
                            {
                                var notification = JsonConvert.DeserializeObject(responseNotification["data"] as string) as Newtonsoft.Json.Linq.JObject;
                                int notificationValue = (int)notification["NotificationValue"];
                                settings.NotificationFlags = notificationValue;
                            }
                        }

                        // Settings are saved even when loading returned an error, so the profile
                        // fields persist.
                        DatabaseManager.SaveSettings(settings);
                    }
                    App.hideActivity();


                    // Check error message
                    if (string.IsNullOrWhiteSpace(errorMessage))
                    {
                        // Clearing the fields before pushing the next page means returning here
                        // shows an empty form.
                        Username.Text = "";
                        Password.Text = "";
                        await this.Navigation.PushAsync(new SetPinCodePage());
                    }
                    else
                    {
                        // Alert error
                        await DisplayAlert(errorMessage, AppResources.LoginFailedServerError, AppResources.Ok);
                    }

                }
                else
                {
                    App.hideActivity();
                    await DisplayAlert(AppResources.InvalidNamePassword, AppResources.CheckTryAgain, AppResources.Ok);
                }
            }
            catch (Exception e)
            {
                App.hideActivity();
                // The full exception text, stack trace included, becomes the alert title.
                await DisplayAlert(e.ToString(), AppResources.LoginFailed, AppResources.Ok);
            }
        }

        void CancelButtonClicked(object sender, EventArgs args)
        {
           
                // The pop is animated and not awaited, so this handler returns before navigation
                // finishes.
                Navigation.PopAsync(true);
            
        }
        #endregion

        #endregion

    }
}
