using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace LearningDiary.Tests
{
    /// <summary>
    /// The user's steps that several jobs start with, done through the pages as a person would.
    /// </summary>
    public static class Flows
    {
        public const string User = "parent@example.com";
        public const string Password = "Password1";
        public const string Pin = "1234";

        public static void Click(AppHarness app, Button button)
        {
            app.OnMain(() => button.SendClicked());
        }

        public static void Tap(AppHarness app, View view)
        {
            app.OnMain(() => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view));
        }

        public static void Type(AppHarness app, string entryName, string text)
        {
            app.OnMain(() => app.Named<InputView>(entryName).SetValue(Entry.TextProperty, text));
        }

        /// <summary>
        /// From the PIN page: Sign in (or Forgot PIN), then the credentials on SignInPage.
        /// </summary>
        public static void SignIn(AppHarness app, string user = User, string password = Password, string via = null)
        {
            var pinPage = (PinCodeEntryPage)app.CurrentPage;
            var button = via != null
                ? app.Named<Button>(via)
                : app.OnMain(() => (Button)app.Named<StackLayout>("signInPanel").Children[0]);
            Click(app, button);
            Assert.True(app.WaitUntil(() => app.CurrentPage is SignInPage));

            app.OnMain(() =>
            {
                app.Named<Entry>("Username").Text = user;
                app.Named<Entry>("Password").Text = password;
            });
            Click(app, app.Named<Button>("SignInButton"));
        }

        /// <summary>
        /// Enters the PIN twice on SetPinCodePage and presses Set.
        /// </summary>
        public static void SetPin(AppHarness app, string pin = Pin, string confirm = Pin)
        {
            app.OnMain(() =>
            {
                app.Named<Entry>("NewPinEntry").Text = pin;
                app.Named<Entry>("ConfirmNewPinEntry").Text = confirm;
            });
            Click(app, app.Named<Button>("SetButton"));
        }

        /// <summary>
        /// On TagChildrenPage: taps the pupil in row index, then the save icon.
        /// </summary>
        public static void PickChildren(AppHarness app, params int[] rows)
        {
            foreach (int row in rows)
            {
                app.OnMain(() => app.Named<ListView>("PupilListView").NotifyRowTapped(row, null));
            }
            Tap(app, app.OnMain(() => app.CurrentPage.Descendants().OfType<Image>().Last(i => i.GestureRecognizers.Count > 0)));
        }

        /// <summary>
        /// Waits until the main page shows the portfolio of the last viewed pupil.
        /// </summary>
        public static ObservationListPage WaitForPortfolio(AppHarness app)
        {
            Assert.True(app.WaitUntil(() => App.rootPage != null && app.CurrentPage is ObservationListPage
                && PortfolioViewModel.Instance.ObservationList.Count > 0
                && !Acr.UserDialogs.UserDialogs.IsLoading, 20000));
            return (ObservationListPage)app.CurrentPage;
        }

        /// <summary>
        /// A fresh start, signed in with a PIN set, on the main page's portfolio.
        /// </summary>
        public static AppHarness StartSignedIn()
        {
            var app = AppHarness.Start();
            SignIn(app);
            Assert.True(app.WaitUntil(() => app.CurrentPage is SetPinCodePage, 20000));
            SetPin(app);
            // Two pupils and none chosen yet: the main page asks which child to show.
            Assert.True(app.WaitUntil(() => app.CurrentPage is TagChildrenPage, 20000));
            PickChildren(app, 0);
            WaitForPortfolio(app);
            return app;
        }
    }
}
