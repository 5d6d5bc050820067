/*
 * Exercises the main page's side menu. Choose picks a menu entry by setting SelectedItem on the
 * ListView that is the master page's content, which is what tapping a row does. The tests then
 * wait for the page, dialog, stored setting or album file that the entry should lead to. All but
 * one test start from Flows.StartSignedIn.
 */
using System.IO;
using System.Linq;
using LearningDiary.Resources;
using Plugin.Media;
using Xamarin.Forms;
using Xunit;

namespace LearningDiary.Tests
{
    /// <summary>
    /// Main page and menu, select child, take photo or video, sign out.
    /// </summary>
    public class MainPageTests
    {
        static void Choose(AppHarness app, string name)
        {
            app.OnMain(() =>
            {
                // Single throws when no entry, or more than one, has the name.
                var menu = (ListView)((ContentPage)App.rootPage.Master).Content;
                menu.SelectedItem = menu.ItemsSource.Cast<MenuModel>().Single(m => m.Name == name);
            });
        }

        [Fact]
        public void MenuButtonOpensTheMenuAndChoosingAnItemClosesIt()
        {
            using (var app = Flows.StartSignedIn())
            {
                var names = app.OnMain(() => ((ListView)((ContentPage)App.rootPage.Master).Content).ItemsSource.Cast<MenuModel>().Select(m => m.Name).ToArray());
                Assert.Equal(new[] { AppResources.SelectChild, AppResources.TakePhoto, AppResources.TakeVideo, AppResources.MyPreferences, AppResources.SignOut }, names);

                // The menu button is the first RelativeLayout with a gesture recognizer.
                var menuButton = app.OnMain(() => app.CurrentPage.Descendants().OfType<RelativeLayout>().First(v => v.GestureRecognizers.Count > 0));
                Flows.Tap(app, menuButton);
                // Checked at once, without waiting: the tap opens the menu before it returns.
                Assert.True(app.OnMain(() => App.rootPage.IsPresented));

                Choose(app, AppResources.MyPreferences);
                Assert.True(app.WaitUntil(() => app.CurrentPage is MyPreferencesPage));
                // Choosing an entry both navigates and closes the menu.
                Assert.False(app.OnMain(() => App.rootPage.IsPresented));
            }
        }

        [Fact]
        public void SelectChildShowsThatChildsPortfolioAndRemembersIt()
        {
            // Signs in by hand instead of through StartSignedIn, so the child picker can first be
            // saved with no child chosen.
            using (var app = AppHarness.Start())
            {
                Flows.SignIn(app);
                Assert.True(app.WaitUntil(() => app.CurrentPage is SetPinCodePage, 20000));
                Flows.SetPin(app);
                Assert.True(app.WaitUntil(() => app.CurrentPage is TagChildrenPage, 20000));

                // With no rows only the save icon is tapped, which must raise the
                // at-least-one-child alert.
                Flows.PickChildren(app);
                Assert.True(app.WaitUntil(() => app.Dialogs.Any(d => d.Message == AppResources.AtLeastSelectOneChild)));

                Flows.PickChildren(app, 1);
                Flows.WaitForPortfolio(app);
                // Row 1 is pupil 102, so every listed observation belongs to 102.
                Assert.All(PortfolioViewModel.Instance.ObservationList, o => Assert.Equal(102, o.ObsPupilID));

                Choose(app, AppResources.SelectChild);
                Assert.True(app.WaitUntil(() => app.CurrentPage is TagChildrenPage));
                Flows.PickChildren(app, 0);
                Assert.True(app.WaitUntil(() => app.CurrentPage is ObservationListPage
                    && PortfolioViewModel.Instance.ObservationList.All(o => o.ObsPupilID == 101), 20000));
                // The choice is stored as the last viewed pupil.
                Assert.Equal(101, app.OnMain(() => DatabaseManager.GetSettings().LastViewedPupilID));
            }
        }

        [Fact]
        public void TakePhotoAndVideoAreSavedToTheAlbum()
        {
            using (var app = Flows.StartSignedIn())
            {
                // Photos and videos taken from the menu are copied into
                // HOME/Pictures/LearningDiary.
                var album = Path.Combine(app.Home, "Pictures", "LearningDiary");
                MediaImplementation.HasCamera = false;
                try
                {
                    Choose(app, AppResources.TakePhoto);
                    Assert.True(app.WaitUntil(() => app.Dialogs.Any(d => d.Message == AppResources.NoCameraAvailable)));
                }
                finally
                {
                    MediaImplementation.HasCamera = true;
                }

                MediaImplementation.PictureFile = TestPictures.Jpeg(app.Home, "photo.jpg");
                MediaImplementation.VideoFile = Path.Combine(app.Home, "clip.mp4");
                // Only the copy's arrival in the album is checked, so a few bytes serve as the
                // clip.
                File.WriteAllBytes(MediaImplementation.VideoFile, new byte[] { 0, 0, 0, 24 });
                try
                {
                    Choose(app, AppResources.TakePhoto);
                    // GetFiles throws on a missing folder, so the folder's existence is tested
                    // first.
                    Assert.True(app.WaitUntil(() => Directory.Exists(album) && Directory.GetFiles(album, "*.jpg").Length == 1));
                    Choose(app, AppResources.TakeVideo);
                    Assert.True(app.WaitUntil(() => Directory.GetFiles(album, "*.mp4").Length == 1));
                }
                finally
                {
                    MediaImplementation.PictureFile = null;
                    MediaImplementation.VideoFile = null;
                }
            }
        }

        [Fact]
        public void SignOutForgetsTheUserAndOffersSignInOnly()
        {
            using (var app = Flows.StartSignedIn())
            {
                Choose(app, AppResources.SignOut);
                Assert.True(app.WaitUntil(() => app.CurrentPage is PinCodeEntryPage));
                // Signing out removes the stored settings entirely.
                Assert.Null(app.OnMain(() => DatabaseManager.GetSettings()));
                // The PIN fields are hidden and only the sign-in panel remains.
                Assert.False(app.OnMain(() => app.Named<StackLayout>("pinGroup").IsVisible));
                Assert.True(app.OnMain(() => app.Named<StackLayout>("signInPanel").IsVisible));
            }
        }
    }
}
