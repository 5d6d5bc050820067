/*
 * Sets up the app at launch: it creates the database, registers platform-dependent font sizes,
 * picks a UI language and applies it everywhere, then shows the PIN entry page. ShowMainPage later
 * replaces that page with RootPage. When RootPage opens on the observation list, it loads the last
 * viewed pupil's portfolio behind a loading dialog, then queues unsent observations. IsConnected
 * reports network state.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using LearningDiary.Resources;
using Plugin.Connectivity;
using Plugin.Media;
using Xamarin.Forms;

namespace LearningDiary
{
    public class App : Application
    {
        /// <summary>
        /// Set only by ShowMainPage, so it stays null until the PIN page hands over.
        /// </summary>
        public static RootPage rootPage;

        public App()
        {

            DatabaseManager.CreateDatabase();

            this.Resources = new ResourceDictionary();

            // OnPlatform's arguments are iOS, Android, WinPhone, so iOS gets a slightly smaller
            // size than the key name, e.g. 16 for FontSize20.
            this.Resources.Add("FontSize20", Device.OnPlatform<double>(16, 20, 20));
            this.Resources.Add("FontSize17", Device.OnPlatform<double>(14, 17, 17));
            this.Resources.Add("FontSize15", Device.OnPlatform<double>(13, 15, 15));
            this.Resources.Add("FontSize14", Device.OnPlatform<double>(12, 14, 14));
            this.Resources.Add("FontSize12", Device.OnPlatform<double>(10, 12, 12));

            Settings setting = DatabaseManager.GetSettings();
            string language = null;

            if (setting != null)
            {
                // A stored setting always wins over the device culture.
                language = setting.DefaultLanguage;
            }
            else
            {

                var ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();

                string languageCode = ci.TwoLetterISOLanguageName;

                MyPreferencesViewModel vm = new MyPreferencesViewModel();

                // Takes the first supported language whose name starts with the device's
                // two-letter code, e.g. "fi" picks a "fi-…" entry; with no match it falls back to
                // "en-GB".
                language = vm.Languages
                                .FirstOrDefault(l => 
                                    l.LanguageName.StartsWith(languageCode)
                                )?.LanguageName ?? "en-GB";
            }

            // An empty stored language skips this block and leaves the current culture untouched.
            if (!string.IsNullOrEmpty(language))
            {
                var culture = new CultureInfo(language);

                DependencyService.Get<ILocalize>().SetLocale(language);

                TranslateExtension.CurrentCulture = culture;

                // Sets the defaults for threads created later, so background work formats and
                // localizes like the UI.
                CultureInfo.DefaultThreadCurrentCulture = culture;
                CultureInfo.DefaultThreadCurrentUICulture = culture;
                AppResources.Culture = culture;
            }


            CrossMedia.Current.Initialize();

            MainPage = new NavigationPage(new PinCodeEntryPage());

        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }

        public static void ShowMainPage()
        {
            rootPage = new RootPage();
            App.Current.MainPage = rootPage;

            // Unsent observations are only gathered when the detail page starts on the observation
            // list.
            NavigationPage navPage = rootPage.Detail as NavigationPage;

            if (navPage.CurrentPage.GetType() == typeof(ObservationListPage))
            {
                showActivity(AppResources.PreparingPortfolio);

                int selectedPupilID = DatabaseManager.GetSettings().LastViewedPupilID;

                // The continuation runs on the captured UI context because it changes a shared
                // collection and a page. It runs once the read finishes, whether or not it
                // succeeded.
                PortfolioViewModel.Instance.ReadObservationsForPupil(selectedPupilID)
                    .ContinueWith(task =>
                    {

                        // Only observations flagged for sending that have at least one pupil are
                        // queued.
                        var unsentObservations = DatabaseManager.GetAllObservation().Where(o => o.IsNeedSent && o.Pupils?.Count > 0);

                        foreach (var observation in unsentObservations)
                        {
                            PortfolioViewModel.Instance.UnsentObservations.Add(observation);
                            (navPage.CurrentPage as ObservationListPage)?.updateSentStatus();
                        }

                        hideActivity();

                    }
                    , TaskScheduler.FromCurrentSynchronizationContext());
            }
        }
    
        public static void showActivity(string message)
        {
            UserDialogs.Instance.ShowLoading(message);
        }

        public static void hideActivity()
        {
            UserDialogs.Instance.HideLoading();
        }

        public static bool IsConnected()
        {
            // On Windows a registered IMediaManager answers instead. Without one, this falls back
            // to the connectivity plugin.
            if (Device.RuntimePlatform == "Windows")
            {
                IMediaManager mediaManager = DependencyService.Get<IMediaManager>();
                if(mediaManager != null)
                {
                    return mediaManager.IsConnected();
                }
            }

            return CrossConnectivity.Current.IsConnected;
        }


    }
}
