/*
 * Gatekeeps entry to the app behind a locally stored four-digit PIN, and otherwise offers sign-in
 * and registration. The constructor prepares the media directory and sets which panels show from
 * two things: whether local settings exist and whether there is a connection. While the page is
 * shown, connectivity events keep the panels in step with the connection. A matching PIN opens the
 * main page directly when offline. When online, it first checks the token, reloads login data from
 * the server and refreshes the notification flags.
 */
using Acr.UserDialogs;
using LearningDiary.Resources;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LearningDiary
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinCodeEntryPage : LearningDiaryBasePage
    {
		public PinCodeEntryPage () : base()
		{
			// InitializeComponent must run first, because every named control used below comes
			// from the XAML.
			InitializeComponent();
            // Pages pushed from here get a single-space back label, so the page title does not
            // appear beside their back arrow.
            NavigationPage.SetBackButtonTitle(this, " ");
            btnRegister.IsVisible = false;

            // The media directory is created up front if it is missing, so later media code can
            // assume it exists.
            var mediaManager = DependencyService.Get<IMediaManager>();
            var dirPath = mediaManager.GetMediaDirectory();
            if (!mediaManager.IsExist(dirPath))
            {
                mediaManager.CreateDir(dirPath);
            }

            // The PIN entry only makes sense once settings have been saved locally. Pressing Done
            // on the keyboard then submits through PinCode_Completed.
            if (DatabaseManager.GetSettings() != null)
            {
                pinGroup.IsVisible = true;
                PinCode.ReturnType = ReturnType.Done;
                PinCode.Completed += PinCode_Completed;
            }

            // This only sets the starting state. Later changes arrive through
            // Current_ConnectivityChanged, and only while the page is on screen.
            if (!App.IsConnected())
            {
                noInternetPanel.IsVisible = true;
                signInPanel.IsVisible = false;
                forgotPinButton.IsVisible = false;
            }
		}

        private void Current_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            noInternetPanel.IsVisible = !e.IsConnected;
            signInPanel.IsVisible = e.IsConnected;
            forgotPinButton.IsVisible = e.IsConnected;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribed only while shown, so a popped or replaced page is not kept alive.
            CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            CrossConnectivity.Current.ConnectivityChanged -= Current_ConnectivityChanged;
        }

        /// <summary>
        /// Shows the no-connection alert itself, so callers just return when the result is false.
        /// </summary>
        private async Task<bool> CheckInternet()
        {
            if (!App.IsConnected())
            {
                await DisplayAlert(AppResources.NoConnection, AppResources.NoInternetError, AppResources.Ok);
                return false;
            }
            return true;
        }

		void PinCode_Completed (object sender, EventArgs e)
		{
			// The enabled state doubles as the length check: Done on "123" does nothing, while
			// Done on "1234" submits.
			if (AccessButton.IsEnabled) 
            	AccessButtonClicked(AccessButton, new EventArgs());
		}

		void PinCode_TextChanged (object sender, TextChangedEventArgs e)
		{
			try 
            {
                // The button is enabled only for exactly four characters. If the length cannot be
                // read, the exception is swallowed and the button keeps its previous state.
                AccessButton.IsEnabled = PinCode.Text.Length == 4;
			} catch{}
		}

        private async void AccessButtonClicked(object sender, EventArgs args)
        {
            try
            {
                Settings settings = DatabaseManager.GetSettings();

                // The checks run in order: empty entry, wrong length, no stored PIN, then
                // mismatch. Each failure alerts and stops.
                if (String.IsNullOrEmpty(PinCode.Text))
                {
                    UserDialogs.Instance.Alert(AppResources.FillAllFields, AppResources.ValidationError, AppResources.Ok);
                    return;
                }

                if (PinCode.Text.Length != 4)
                {
                    UserDialogs.Instance.Alert(AppResources.PinFourLimit, AppResources.ValidationError, AppResources.Ok);
                    return;
                }

                if (settings == null || String.IsNullOrEmpty(settings.PINCode))
                {
                    UserDialogs.Instance.Alert(AppResources.CheckTryAgain, AppResources.InvalidPin, AppResources.Ok);
                    return;
                }

                if (settings.PINCode == PinCode.Text)
                {
                    // With the correct PIN and no connection, the main page opens without any
                    // server contact.
                    if (App.IsConnected())
                    {
                        // The in-memory portfolio state is cleared before the server reload. The
                        // cached parents, branches and pupils are replaced by the reload once the
                        // server has answered, so a failed token check or reload keeps them.
                        PortfolioViewModel.Instance.ObservationList.Clear();
                        PortfolioViewModel.Instance.UnsentObservations.Clear();
                        PortfolioViewModel.Instance.SelectedChildren.Clear();
                        PortfolioViewModel.Instance.SelectedMedias.Clear();

                        NetHttp netHttp = NetHttp.Instance;

                        // The token is checked before the activity indicator is shown, so this
                        // early return has nothing to hide.
                        if (netHttp.IsTokenExpired())
                        {
                            UserDialogs.Instance.Alert(AppResources.SessionExpiry, AppResources.LoginFailed, AppResources.Ok);
                            return;
                        }
                        
                        App.showActivity("");
                        string result = await DatabaseManager.LoadLoginDatasFromServer();

                        // LoadLoginDatasFromServer signals success with an empty or null string.
                        // Any other text is an error, shown in parentheses in the alert.
                        if (String.IsNullOrEmpty(result))
                        {
                            var response = await netHttp.CallGet("notificationsetting", null);
                            // A response containing an "error" key leaves the stored flags
                            // unchanged, and login still goes on to the main page.
                            if (!response.ContainsKey("error"))
                            {
                                // The "data" entry is a JSON string whose NotificationValue is
                                // read as an int and saved with the settings.
                                int notificationFlags = (int)(JsonConvert.DeserializeObject(response["data"] as string) as JObject)["NotificationValue"];
                                settings.NotificationFlags = notificationFlags;
                                DatabaseManager.SaveSettings(settings);
                            }

                            // The indicator is hidden before the subscription call, so it is not
                            // showing while that call is awaited.
                            App.hideActivity();
                            await netHttp.SubscribeForNotification();
                            
                            App.ShowMainPage();
                        }
                        else
                        {
                            App.hideActivity();
                            // Connectivity is checked again so that a dropped connection gets its
                            // own message instead of the server error text.
                            if (App.IsConnected())
                            {
                                UserDialogs.Instance.Alert(AppResources.LoginFailedServerError + "(" + result + ")", AppResources.LoginFailed, AppResources.Ok);
                            }
                            else
                            {
                                UserDialogs.Instance.Alert(AppResources.LoginFailedNoConnectivity, AppResources.LoginFailed, AppResources.Ok);
                            }
                        }
                    }
                    else
                    {
                        App.ShowMainPage();
                    }
                }
                else
                {
                    UserDialogs.Instance.Alert(AppResources.CheckTryAgain, AppResources.InvalidPin, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                // Hidden here as well, because the exception may come after showActivity. The full
                // exception text goes into the alert.
                App.hideActivity();
                UserDialogs.Instance.Alert(ex.ToString(), AppResources.LoginFailed, AppResources.Ok);
            }
        }

        /// <summary>
        /// Forgot PIN and Sign In lead to the same SignInPage. Both are gated on a live connection.
        /// </summary>
        private async void ForgotPinButtonClicked(object sender, EventArgs args)
        {
            if (!await CheckInternet())
            {
                return;
            }
            await Navigation.PushAsync(new SignInPage());
        }

        private async void SignInButtonClicked(object sender, EventArgs args)
        {
            if (!await CheckInternet())
            {
                return;
            }
            await Navigation.PushAsync(new SignInPage());
        }

        /// <summary>
        /// The button is hidden in the constructor, so this handler runs only if something makes it
        /// visible again.
        /// </summary>
        private async void RegisterButtonClicked(object sender, EventArgs args)
        {
            if (!await CheckInternet())
            {
                return;
            }
            await Navigation.PushAsync(new RegistrationPage(null));
        }
    }
}
