/*
 * Drives the preferences screens end to end through an AppHarness started signed in. Each test
 * opens My preferences from the master menu, clicks through to a sub-page, fills entries on the
 * main thread and saves, then waits for a dialog or a page change. Results are checked in three
 * places: the page now shown, the local database through DatabaseManager, and the server through
 * NetHttp. Tests that change shared state, such as the account's profile or the app culture, put
 * it back in finally blocks so later tests start from the same account and English resources.
 */
using System.Globalization;
using System.Linq;
using LearningDiary.Resources;
using XLabs.Forms.Controls;
using CheckBox = XLabs.Forms.Controls.CheckBox;
using Xamarin.Forms;
using Xunit;

namespace LearningDiary.Tests
{
    /// <summary>
    /// My preferences: my details, my notifications, change PIN.
    /// </summary>
    public class PreferencesTests
    {
        /// <summary>
        /// Finds the menu entry whose TargetType is MyPreferencesPage in the first ListView under
        /// the master page and navigates to it on the main thread. Single throws if the menu holds
        /// zero entries for that page, or more than one. The cast on return relies on the wait
        /// having passed.
        /// </summary>
        static MyPreferencesPage OpenPreferences(AppHarness app)
        {
            app.OnMain(() => App.rootPage.NavigateTo(App.rootPage.Master.Descendants().OfType<ListView>().First()
                .ItemsSource.Cast<MenuModel>().Single(m => m.TargetType == typeof(MyPreferencesPage))));
            Assert.True(app.WaitUntil(() => app.CurrentPage is MyPreferencesPage));
            return (MyPreferencesPage)app.CurrentPage;
        }

        /// <summary>
        /// Saving is a tap on the view named SavePanel rather than a button click, so it goes
        /// through Flows.Tap; the details and notifications pages both save this way.
        /// </summary>
        static void Save(AppHarness app)
        {
            Flows.Tap(app, app.Named<View>("SavePanel"));
        }

        [Fact]
        public void MyDetailsAreCheckedPostedAndStored()
        {
            using (var app = Flows.StartSignedIn())
            {
                Flows.Click(app, OpenPreferences(app).FindByName<Button>("MyDetailsButton"));
                Assert.True(app.WaitUntil(() => app.CurrentPage is MyDetailsPage));
                // The email entry starts out holding the signed-in account's address, and the
                // mismatch and restore steps below rely on that.
                Assert.Equal(Flows.User, app.OnMain(() => app.Named<Entry>("EmailEntry").Text));

                string first = app.OnMain(() => app.Named<Entry>("FirstnameEntry").Text);
                // An empty first name must be refused with FillAllFields. The original value is
                // kept so the next step can put it back.
                app.OnMain(() => app.Named<Entry>("FirstnameEntry").Text = "");
                Save(app);
                Assert.True(app.WaitUntil(() => app.Dialogs.Any(d => d.Message == AppResources.FillAllFields)));

                app.OnMain(() =>
                {
                    app.Named<Entry>("FirstnameEntry").Text = first;
                    // Changing EmailEntry while leaving ConfirmEmailEntry untouched must give
                    // NotMatchEmail.
                    app.Named<Entry>("EmailEntry").Text = "other@example.com";
                });
                Save(app);
                Assert.True(app.WaitUntil(() => app.Dialogs.Any(d => d.Message == AppResources.NotMatchEmail)));

                app.OnMain(() =>
                {
                    app.Named<Entry>("EmailEntry").Text = Flows.User;
                    app.Named<Entry>("LastnameEntry").Text = "Parent-Smith";
                });
                Save(app);
                // A valid save returns to My preferences; the 20000 ms wait leaves room for the
                // post to the server.
                Assert.True(app.WaitUntil(() => app.CurrentPage is MyPreferencesPage, 20000));
                // The new last name must appear both in the local user record and in the /login
                // data the server now returns, showing the save reached both stores.
                Assert.Equal("Parent-Smith", app.OnMain(() => DatabaseManager.GetUserInfo().LastName));
                var login = app.OnMain(() => NetHttp.Instance.CallGet("/login")).Result;
                Assert.Contains("Parent-Smith", (string)login["data"]);

                // A new email ends the session: the user signs in again with it.
                Flows.Click(app, app.OnMain(() => ((MyPreferencesPage)app.CurrentPage).FindByName<Button>("MyDetailsButton")));
                Assert.True(app.WaitUntil(() => app.CurrentPage is MyDetailsPage));
                app.OnMain(() =>
                {
                    // Both email entries match, so validation passes and the changed address is
                    // posted.
                    app.Named<Entry>("EmailEntry").Text = "jane@example.com";
                    app.Named<Entry>("ConfirmEmailEntry").Text = "jane@example.com";
                });
                Save(app);
                try
                {
                    Assert.True(app.WaitUntil(() => app.CurrentPage is SignInPage, 20000));
                    // GetToken with the new address and the unchanged password must succeed,
                    // showing the server accepted the new email.
                    Assert.True(app.OnMain(() => NetHttp.Instance.GetToken("jane@example.com", Flows.Password)).Result);
                }
                finally
                {
                    // The profile is posted back even if the sign-in checks above fail, so the
                    // shared account keeps its usual email and name for other tests.
                    var restore = Newtonsoft.Json.JsonConvert.SerializeObject(new UserBaseModel { Title = "Mrs", FirstName = first, LastName = "Parent", EmailAddress = Flows.User });
                    app.OnMain(() => NetHttp.Instance.CallPost("/profile", restore)).Wait();
                }
            }
        }

        [Fact]
        public void ANewLanguageSwitchesTheCultureAndReopensThePreferences()
        {
            using (var app = Flows.StartSignedIn())
            {
                Flows.Click(app, OpenPreferences(app).FindByName<Button>("MyDetailsButton"));
                Assert.True(app.WaitUntil(() => app.CurrentPage is MyDetailsPage));
                try
                {
                    // Index 1 of LanguagePicker is expected to be cy-GB, as the asserts below
                    // check.
                    app.OnMain(() => app.Named<ExtendedPicker>("LanguagePicker").SelectedIndex = 1);
                    Save(app);
                    Assert.True(app.WaitUntil(() => app.CurrentPage is MyPreferencesPage, 20000));
                    // The choice must land in three places: the stored settings, the translate
                    // extension's culture and the default UI culture for new threads.
                    Assert.Equal("cy-GB", app.OnMain(() => DatabaseManager.GetSettings().DefaultLanguage));
                    Assert.Equal("cy-GB", TranslateExtension.CurrentCulture.Name);
                    Assert.Equal("cy-GB", CultureInfo.DefaultThreadCurrentUICulture.Name);
                }
                finally
                {
                    // Puts en-GB back into the process-wide statics that the language save
                    // changes, including AppResources.Culture, because later tests read them.
                    var english = new CultureInfo("en-GB");
                    TranslateExtension.CurrentCulture = english;
                    CultureInfo.DefaultThreadCurrentCulture = english;
                    CultureInfo.DefaultThreadCurrentUICulture = english;
                    AppResources.Culture = english;
                }
            }
        }

        [Fact]
        public void NotificationFlagsAreSavedOnlyWhenThePostSucceeds()
        {
            using (var app = Flows.StartSignedIn())
            {
                var preferences = OpenPreferences(app);
                Flows.Click(app, preferences.FindByName<Button>("MyNotificationsButton"));
                Assert.True(app.WaitUntil(() => app.CurrentPage is MyNotificationsPage));
                // Bit 2 of NotificationFlags backs endOfTermCheck, so the box must start in step
                // with the stored flags.
                int flags = app.OnMain(() => DatabaseManager.GetSettings().NotificationFlags);
                Assert.Equal((flags & 2) != 0, app.OnMain(() => app.Named<CheckBox>("endOfTermCheck").Checked));

                // Inverts the box. With flags 5, 5 & 2 is 0, so the box becomes checked, and a
                // good save should store 5 ^ 2 = 7.
                app.OnMain(() => app.Named<CheckBox>("endOfTermCheck").Checked = (flags & 2) == 0);
                string token = NetHttp.Instance.AccessToken;
                // A bad access token makes the post fail; the Failed dialog must appear and the
                // stored flags must stay as they were.
                NetHttp.Instance.AccessToken = "not-a-token";
                Save(app);
                Assert.True(app.WaitUntil(() => app.Dialogs.Any(d => d.Title == AppResources.Failed)));
                Assert.Equal(flags, app.OnMain(() => DatabaseManager.GetSettings().NotificationFlags));

                // With the real token restored, the same save succeeds and only bit 2 changes.
                NetHttp.Instance.AccessToken = token;
                Save(app);
                Assert.True(app.WaitUntil(() => app.CurrentPage is MyPreferencesPage));
                Assert.Equal(flags ^ 2, app.OnMain(() => DatabaseManager.GetSettings().NotificationFlags));

                Flows.Click(app, preferences.FindByName<Button>("MyNotificationsButton"));
                Assert.True(app.WaitUntil(() => app.CurrentPage is MyNotificationsPage));
                // Sets the box back to its starting state so the account keeps its flags. The wait
                // covers both the page and the stored flags.
                app.OnMain(() => app.Named<CheckBox>("endOfTermCheck").Checked = (flags & 2) != 0);
                Save(app);
                Assert.True(app.WaitUntil(() => app.CurrentPage is MyPreferencesPage && DatabaseManager.GetSettings().NotificationFlags == flags));
            }
        }

        [Fact]
        public void ChangePinNeedsTheExistingOneAndTheNextUnlockTakesTheNew()
        {
            using (var first = Flows.StartSignedIn())
            {
                Flows.Click(first, OpenPreferences(first).FindByName<Button>("ChangePinButton"));
                Assert.True(first.WaitUntil(() => first.CurrentPage is ChangePINPage));
                first.OnMain(() =>
                {
                    // An existing PIN that the test expects not to be the account's must be
                    // rejected with TryPinMatchWithExisting.
                    first.Named<Entry>("ExistingPinEntry").Text = "0000";
                    first.Named<Entry>("NewPinEntry").Text = "5678";
                    first.Named<Entry>("ConfirmNewPinEntry").Text = "5678";
                });
                Flows.Click(first, first.Named<Button>("SetButton"));
                Assert.True(first.WaitUntil(() => first.UserDialogs.Contains("alert: " + AppResources.ValidationError + ": " + AppResources.TryPinMatchWithExisting)));

                // With the real existing PIN the change goes through and returns to My
                // preferences.
                first.OnMain(() => first.Named<Entry>("ExistingPinEntry").Text = Flows.Pin);
                Flows.Click(first, first.Named<Button>("SetButton"));
                Assert.True(first.WaitUntil(() => first.CurrentPage is MyPreferencesPage));

                // The restarted run reads the stored settings, so its PIN page must accept 5678
                // and open the portfolio.
                using (var app = first.Restart())
                {
                    app.OnMain(() => app.Named<Entry>("PinCode").Text = "5678");
                    Flows.Click(app, app.Named<Button>("AccessButton"));
                    Flows.WaitForPortfolio(app);
                }
            }
        }
    }
}
