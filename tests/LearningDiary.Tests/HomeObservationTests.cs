using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LearningDiary.Resources;
using Newtonsoft.Json;
using Plugin.Media;
using Xamarin.Forms;
using Xunit;

namespace LearningDiary.Tests
{
    /// <summary>
    /// Home observation: write, add a photo, tag children, send now or later.
    /// </summary>
    public class HomeObservationTests
    {
        /// <summary>
        /// Opens the form, fills it, adds a photo (after a cancelled try) and tags the pupils in
        /// the given rows; returns the photo's stored media.
        /// </summary>
        static Media Write(AppHarness app, string title, params int[] rows)
        {
            var page = (ObservationListPage)app.CurrentPage;
            // The form opens on the same page: later steps keep using page, and tagging returns to
            // it.
            Flows.Click(app, app.OnMain(() => page.Descendants().OfType<Button>().First(b => b.Text.StartsWith("+ Add"))));
            app.OnMain(() =>
            {
                page.Descendants().OfType<CustomEntry>().First().Text = title;
                page.Descendants().OfType<CustomEditor>().First().Text = "What we did at home.";
            });
            // Of the tappable content views, index 0 opens the media choice and index 1 the child
            // picker.
            var buttons = app.OnMain(() => page.Descendants().OfType<ContentView>().Where(v => v.GestureRecognizers.Count > 0).ToList());

            // No answer is queued, so the action sheet is cancelled and no media may be selected.
            Flows.Tap(app, buttons[0]);
            Assert.True(app.WaitUntil(() => app.Dialogs.Any(d => d.Kind == "actionsheet")));
            Assert.Empty(PortfolioViewModel.Instance.SelectedMedias);

            // Without a camera the alert ends the choice; the camera is not asked.
            int crashes = Android.OS.Looper.Crashes.Count;
            MediaImplementation.HasCamera = false;
            try
            {
                app.Answer(AppResources.MediaOptionPhotograph);
                Flows.Tap(app, buttons[0]);
                Assert.True(app.WaitUntil(() => app.Dialogs.Any(d => d.Title == AppResources.NoCameraTitle)));
            }
            finally
            {
                MediaImplementation.HasCamera = true;
            }

            // The picker returns this file as the photo taken.
            MediaImplementation.PictureFile = TestPictures.Jpeg(app.Home, "home.jpg");
            app.Answer(AppResources.MediaOptionPhotograph);
            Flows.Tap(app, buttons[0]);
            Assert.True(app.WaitUntil(() => PortfolioViewModel.Instance.SelectedMedias.Count == 1));
            Assert.Equal(crashes, Android.OS.Looper.Crashes.Count);
            MediaImplementation.PictureFile = null;
            var media = PortfolioViewModel.Instance.SelectedMedias[0];
            Assert.True(File.Exists(app.OnMain(() => media.GetFullPath())));
            Assert.True(File.Exists(app.OnMain(() => media.GetThumbsPath())));
            // The picture has no orientation tag, so it is stored as it was taken: landscape.
            Assert.Equal(64, SkiaSharp.SKBitmap.DecodeBounds(app.OnMain(() => media.GetFullPath())).Width);

            Flows.Tap(app, buttons[1]);
            Assert.True(app.WaitUntil(() => app.CurrentPage is TagChildrenPage));
            Flows.PickChildren(app, rows);
            // Tagging returns to the form with one selected child per row; rows 0 and 1 give two.
            Assert.True(app.WaitUntil(() => app.CurrentPage == page && page.SelectedChildren.Count == rows.Length));

            // The first tappable StackLayout is the send control; the caller waits for the result.
            Flows.Tap(app, app.OnMain(() => page.Descendants().OfType<StackLayout>().First(v => v.GestureRecognizers.Count > 0)));
            return media;
        }

        static string Portfolio(AppHarness app, int pupilID)
        {
            var body = JsonConvert.SerializeObject(new Dictionary<string, object> { ["PupilID"] = pupilID, ["BranchKey"] = "BR-12", ["ObsID"] = "" });
            // OnMain returns the task from CallPost; .Result waits on the test thread, so the main
            // thread stays free to finish the request.
            return (string)app.OnMain(() => NetHttp.Instance.CallPost("portfolio", body)).Result["data"];
        }

        [Fact]
        public void AnObservationWithAPhotoReachesEachTaggedPupil()
        {
            using (var app = Flows.StartSignedIn())
            {
                // Rows 0 and 1 are pupils 101 and 102, both checked on the server below.
                var media = Write(app, "Baking bread", 0, 1);
                Assert.True(app.WaitUntil(() => app.UserDialogs.Contains("toast: " + AppResources.ObservationSent), 20000));
                // A successful send leaves nothing unsent in memory or in the database and deletes
                // the local photo file.
                Assert.Empty(PortfolioViewModel.Instance.UnsentObservations);
                Assert.Empty(app.OnMain(() => DatabaseManager.GetAllObservation()));
                Assert.False(File.Exists(app.OnMain(() => media.GetFullPath())));

                Assert.Contains("Baking bread", Portfolio(app, 101));
                Assert.Contains("Baking bread", Portfolio(app, 102));

                app.OnMain(() => app.CurrentPage.Descendants().OfType<ListView>().First().BeginRefresh());
                Assert.True(app.WaitUntil(() => PortfolioViewModel.Instance.ObservationList.Any(o => o.ObsTitle == "Baking bread"), 20000));
            }
        }

        [Fact]
        public void AFailedSendKeepsTheObservation()
        {
            using (var app = Flows.StartSignedIn())
            {
                string token = NetHttp.Instance.AccessToken;
                // A token the server refuses makes the send fail once the form is done.
                NetHttp.Instance.AccessToken = "not-a-token";
                try
                {
                    var media = Write(app, "Refused", 0);
                    Assert.True(app.WaitUntil(() => app.UserDialogs.Contains("toast: " + AppResources.ObservationNotSent), 20000));
                    // After a failed send one observation stays unsent, in memory and in the
                    // database, and its photo is kept.
                    Assert.Single(PortfolioViewModel.Instance.UnsentObservations);
                    Assert.Single(app.OnMain(() => DatabaseManager.GetAllObservation()));
                    Assert.True(File.Exists(app.OnMain(() => media.GetFullPath())));
                }
                finally
                {
                    NetHttp.Instance.AccessToken = token;
                }
            }
        }

        [Fact]
        public void OfflineObservationsWaitAndAreSentAfterARestart()
        {
            using (var first = Flows.StartSignedIn())
            {
                // Offline before writing, so the send stops with the no-connection toast.
                first.SetConnected(false);
                var media = Write(first, "Walk in the rain", 0);
                Assert.True(first.WaitUntil(() => first.UserDialogs.Contains("toast: " + AppResources.NoConnection)));
                Assert.Single(PortfolioViewModel.Instance.UnsentObservations);
                // The unsent banner is the first Frame whose content is a Grid.
                var banner = first.OnMain(() => first.CurrentPage.Descendants().OfType<Frame>().First(f => f.Content is Grid));
                Assert.True(first.OnMain(() => banner.IsVisible));

                string file = first.OnMain(() => media.GetFullPath());
                // Collecting garbage and running finalizers before the check shows that the stored
                // photo outlasts them.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                Assert.True(File.Exists(file));

                // Restart keeps the same HOME, so the database and files survive; the inner
                // harness deletes that folder on dispose, while the outer one, no longer owning
                // it, only stops its looper.
                using (var app = first.Restart())
                {
                    // After a restart the saved user only needs the PIN.
                    app.OnMain(() => app.Named<Entry>("PinCode").Text = Flows.Pin);
                    Flows.Click(app, app.Named<Button>("AccessButton"));
                    Flows.WaitForPortfolio(app);
                    Assert.True(app.WaitUntil(() => PortfolioViewModel.Instance.UnsentObservations.Count == 1));
                    banner = app.OnMain(() => app.CurrentPage.Descendants().OfType<Frame>().First(f => f.Content is Grid));
                    Assert.True(app.OnMain(() => banner.IsVisible));

                    // Tapping the banner's image sends the waiting observation, after which the
                    // banner hides.
                    Flows.Tap(app, app.OnMain(() => banner.Descendants().OfType<Image>().First()));
                    Assert.True(app.WaitUntil(() => app.UserDialogs.Contains("toast: " + AppResources.ObservationSent), 20000));
                    Assert.Empty(PortfolioViewModel.Instance.UnsentObservations);
                    Assert.False(app.OnMain(() => banner.IsVisible));
                    Assert.Contains("Walk in the rain", Portfolio(app, 101));
                }
            }
        }
    }
}
