/*
 * Walks the sign-in and PIN flows through AppHarness. A fresh start signs in, sets a PIN and lands
 * on the root page, while a Restart of a signed-in run shows the PIN page, where Unlock types a
 * PIN and presses the access button. Outcomes are read from the user dialogs log, the current page
 * and the local database. Restart(connected: false) covers the offline path, where the portfolio
 * comes from what the first run stored.
 */
using System.Linq;
using LearningDiary.Resources;
using Xamarin.Forms;
using Xunit;

namespace LearningDiary.Tests
{
    /// <summary>
    /// Sign in, set PIN, unlock with PIN, forgot PIN.
    /// </summary>
    public class SignInTests
    {
        /// <summary>
        /// Fills PinCode and clicks AccessButton; callers wait for the result themselves.
        /// </summary>
        static void Unlock(AppHarness app, string pin)
        {
            app.OnMain(() => app.Named<Entry>("PinCode").Text = pin);
            Flows.Click(app, app.Named<Button>("AccessButton"));
        }

        [Fact]
        public void SignInStoresTheAccountThenAsksForAPin()
        {
            using (var app = AppHarness.Start())
            {
                // A user name of only spaces must be refused with FillAllFields, whatever the
                // password.
                Flows.SignIn(app, user: "  ", password: "wrong");
                Assert.True(app.WaitUntil(() => app.UserDialogs.Contains("alert: " + AppResources.ValidationError + ": " + AppResources.FillAllFields)));

                // A real user with the wrong password must give InvalidNamePassword and leave no
                // settings stored.
                app.OnMain(() => app.Named<Entry>("Username").Text = Flows.User);
                Flows.Click(app, app.Named<Button>("SignInButton"));
                Assert.True(app.WaitUntil(() => app.Dialogs.Any(d => d.Title == AppResources.InvalidNamePassword)));
                Assert.Null(app.OnMain(() => DatabaseManager.GetSettings()));

                app.OnMain(() => app.Named<Entry>("Password").Text = Flows.Password);
                Flows.Click(app, app.Named<Button>("SignInButton"));
                Assert.True(app.WaitUntil(() => app.CurrentPage is SetPinCodePage, 20000));

                // By the time SetPinCodePage shows, a good sign-in has already stored the token,
                // the first name and flags, both pupils with their branch keys, the parent-pupil
                // links and the user record.
                app.OnMain(() =>
                {
                    var settings = DatabaseManager.GetSettings();
                    Assert.Equal(NetHttp.Instance.AccessToken, settings.AccessToken);
                    Assert.Equal("Jane", settings.UserFirstName);
                    Assert.Equal(5, settings.NotificationFlags);
                    Assert.Equal(new[] { 101, 102 }, DatabaseManager.GetAllPupils().Select(p => p.PupilID).OrderBy(i => i));
                    Assert.Equal("BR-12", DatabaseManager.GetPupilByPupilID(101).BranchKey);
                    Assert.Equal(2, DatabaseManager.GetAllParentPupils().Count);
                    Assert.Equal(Flows.User, DatabaseManager.GetUserInfo().EmailAddress);
                });
            }
        }

        [Fact]
        public void SetPinNeedsFourMatchingDigits()
        {
            using (var app = AppHarness.Start())
            {
                Flows.SignIn(app);
                Assert.True(app.WaitUntil(() => app.CurrentPage is SetPinCodePage, 20000));

                // Two digits fail the length rule and 1234 against 1243 fails the match rule;
                // neither attempt may store a PIN.
                Flows.SetPin(app, "12", "12");
                Assert.True(app.WaitUntil(() => app.UserDialogs.Contains("alert: " + AppResources.ValidationError + ": " + AppResources.PinFourLimit)));
                Flows.SetPin(app, "1234", "1243");
                Assert.True(app.WaitUntil(() => app.UserDialogs.Contains("alert: " + AppResources.ValidationError + ": " + AppResources.NotMatchPin)));
                Assert.Null(app.OnMain(() => DatabaseManager.GetSettings().PINCode));

                Flows.SetPin(app);
                // A good PIN makes App.rootPage the main page and stores the PIN in settings.
                Assert.True(app.WaitUntil(() => App.rootPage != null && app.OnMain(() => Application.Current.MainPage) == App.rootPage, 20000));
                Assert.Equal(Flows.Pin, app.OnMain(() => DatabaseManager.GetSettings().PINCode));
            }
        }

        [Fact]
        public void AfterARestartTheRightPinOpensThePortfolio()
        {
            using (var first = Flows.StartSignedIn())
            using (var app = first.Restart())
            {
                // After a restart the PIN group is shown for an account that is already stored.
                Assert.True(app.OnMain(() => app.Named<StackLayout>("pinGroup").IsVisible));

                Unlock(app, "9999");
                Assert.True(app.WaitUntil(() => app.UserDialogs.Contains("alert: " + AppResources.InvalidPin + ": " + AppResources.CheckTryAgain)));

                Unlock(app, Flows.Pin);
                Flows.WaitForPortfolio(app);
                // Every loaded observation must belong to pupil 101.
                Assert.All(PortfolioViewModel.Instance.ObservationList, o => Assert.Equal(101, o.ObsPupilID));
            }
        }

        [Fact]
        public void OfflineUnlockReadsTheCachedPortfolio()
        {
            using (var first = Flows.StartSignedIn())
            {
                // Titles from the connected first run are the reference the offline load must
                // reproduce.
                var titles = first.OnMain(() => PortfolioViewModel.Instance.ObservationList.Select(o => o.ObsTitle).ToList());
                using (var app = first.Restart(connected: false))
                {
                    // The list still holds the first run's portfolio: the offline load replaces it.
                    Unlock(app, Flows.Pin);
                    Flows.WaitForPortfolio(app);
                    Assert.Equal(titles, app.OnMain(() => PortfolioViewModel.Instance.ObservationList.Select(o => o.ObsTitle).ToList()));
                }
            }
        }

        [Fact]
        public void AnExpiredSessionStaysOnThePinPage()
        {
            using (var first = Flows.StartSignedIn())
            using (var app = first.Restart())
            {
                app.OnMain(() =>
                {
                    var settings = DatabaseManager.GetSettings();
                    // A last-access time of zero makes the stored session as old as it can be, so
                    // unlocking must report SessionExpiry and stay on the PIN page.
                    settings.LastAcessTickSecs = 0;
                    DatabaseManager.SaveSettings(settings);
                });

                Unlock(app, Flows.Pin);
                Assert.True(app.WaitUntil(() => app.UserDialogs.Contains("alert: " + AppResources.LoginFailed + ": " + AppResources.SessionExpiry)));
                Assert.IsType<PinCodeEntryPage>(app.CurrentPage);
                // The cached pupils stay for an offline unlock.
                Assert.Equal(2, app.OnMain(() => DatabaseManager.GetAllPupils().Count));
            }
        }

        [Fact]
        public void ForgotPinSignsInAgainForANewPin()
        {
            using (var first = Flows.StartSignedIn())
            using (var app = first.Restart())
            {
                // Forgot PIN goes through the sign-in form and the set-PIN page again, and the new
                // PIN replaces the stored one.
                Flows.SignIn(app, via: "forgotPinButton");
                Assert.True(app.WaitUntil(() => app.CurrentPage is SetPinCodePage, 20000));
                Flows.SetPin(app, "4321", "4321");
                Flows.WaitForPortfolio(app);
                Assert.Equal("4321", app.OnMain(() => DatabaseManager.GetSettings().PINCode));
            }
        }
    }
}
