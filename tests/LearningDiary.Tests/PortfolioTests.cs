/*
 * Tests the portfolio list on the main page after Flows.StartSignedIn, which shows pupil 101. List
 * finds the page's ListView, First finds the first observation that has comments, and Tappable
 * finds the tappable view in that observation's card. Tests tap that view and then check the popup
 * on PopupNavigation's stack, the observation's state, or, after Refresh reloads the list, what
 * the server now holds. Popups are closed at the end because PopupNavigation.Instance is shared by
 * the whole process, not owned by one harness.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LearningDiary.Resources;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace LearningDiary.Tests
{
    /// <summary>
    /// Portfolio, like, comments, next steps and assessments, image viewer.
    /// </summary>
    public class PortfolioTests
    {
        static ListView List(AppHarness app)
        {
            // The first ListView among the current page's descendants holds the observations.
            return app.OnMain(() => app.CurrentPage.Descendants().OfType<ListView>().First());
        }

        /// <summary>
        /// The tappable view of the observation's card in the list that shows the given icon
        /// (like, next steps, assessments, a photo), or the comments group for null.
        /// </summary>
        static View Tappable(AppHarness app, ObsTableForView observation, ImageSource icon)
        {
            return app.OnMain(() =>
            {
                var list = List(app);
                // The card is found by the observation's position: ItemsSource is ObservationList
                // itself, so item i in the list is templated cell i.
                int index = PortfolioViewModel.Instance.ObservationList.IndexOf(observation);
                var cell = (ViewCell)list.TemplatedItems[index];
                // Icons are matched by reference, so icon must be the very ImageSource the
                // observation currently exposes; null selects the tappable StackLayout instead.
                return cell.View.Descendants().OfType<View>().First(v => v.GestureRecognizers.Count > 0
                    && (icon == null ? v is StackLayout : (v as CachedImage)?.Source == icon));
            });
        }

        static ObsTableForView First(AppHarness app)
        {
            // Throws if no observation has comments; a commented one gives the comment tests a
            // starting count.
            return app.OnMain(() => PortfolioViewModel.Instance.ObservationList.First(o => o.Comments.Count > 0));
        }

        static void Refresh(AppHarness app)
        {
            app.OnMain(() => List(app).BeginRefresh());
            // After this, tests look an observation up again by ObsID instead of relying on an
            // earlier reference.
            Assert.True(app.WaitUntil(() => List(app).ItemsSource != null && PortfolioViewModel.Instance.ObservationList.Count > 0, 20000));
        }

        [Fact]
        public void PortfolioListsThePupilsObservationsWithThumbnails()
        {
            using (var app = Flows.StartSignedIn())
            {
                var observation = First(app);
                // StartSignedIn picks row 0, which is pupil 101.
                Assert.Equal(101, observation.ObsPupilID);
                Assert.False(string.IsNullOrEmpty(observation.ObsAuthor));
                Assert.False(string.IsNullOrEmpty(observation.ObsComment));
                var photo = observation.Medias.First();
                // Thumbnails are kept in Documents/ILDDirectory, where a file named 101.json for
                // the pupil also appears.
                var thumbnail = Path.Combine(app.Documents, "ILDDirectory", photo.PhotoThumbnailPath);
                Assert.True(app.WaitUntil(() => File.Exists(thumbnail) && photo.ImageSource != null));
                Assert.True(File.Exists(Path.Combine(app.Documents, "ILDDirectory", "101.json")));
                Assert.Same(PortfolioViewModel.Instance.ObservationList, List(app).ItemsSource);

                int count = observation.Comments.Count;
                // The comment is posted straight to the server, not through the UI; Wait blocks
                // the test thread until the request on the main thread completes, and the refresh
                // must then show one more comment.
                app.RunOnMain(() => NetHttp.Instance.CallPost("/myvoice", Newtonsoft.Json.JsonConvert.SerializeObject(new Dictionary<string, object>
                {
                    ["VoiceComment"] = "Seen on the server", ["ParentGUID"] = DatabaseManager.GetSettings().UserGUID, ["BranchKey"] = "BR-12",
                    ["VoiceDate"] = "2026-12-13", ["VoiceTypeID"] = 2, ["VoicePupilID"] = 101, ["VoiceObsID"] = observation.ObsID
                }))).Wait();
                Refresh(app);
                Assert.Equal(count + 1, app.OnMain(() => PortfolioViewModel.Instance.ObservationList.Single(o => o.ObsID == observation.ObsID).Comments.Count));

                // A pupil with no local row gets the server's answer, not an exception.
                Assert.False(string.IsNullOrEmpty(app.OnMain(() => PortfolioViewModel.Instance.ReadObservationsForPupil(999)).Result));
            }
        }

        [Fact]
        public void LikeTogglesOnTheServerAndInTheIcon()
        {
            using (var app = Flows.StartSignedIn())
            {
                var observation = First(app);
                // The current state and icon are kept so the test can check that the tap flips the
                // state and swaps the icon for another instance.
                bool liked = observation.IsLike;
                var icon = observation.LikeIcon;

                Flows.Tap(app, Tappable(app, observation, observation.LikeIcon));
                Assert.True(app.WaitUntil(() => observation.IsLike != liked));
                Assert.NotSame(icon, observation.LikeIcon);

                Refresh(app);
                // After a reload the server's answer carries the flipped value too.
                Assert.Equal(!liked, app.OnMain(() => PortfolioViewModel.Instance.ObservationList.Single(o => o.ObsID == observation.ObsID).IsLike));
            }
        }

        [Fact]
        public void CommentsArePostedAsParentAndListedFirst()
        {
            using (var app = Flows.StartSignedIn())
            {
                var observation = First(app);
                // A null icon targets the comments group.
                Flows.Tap(app, Tappable(app, observation, null));
                Assert.True(app.WaitUntil(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is ObservationCommentsPage));
                var page = (ObservationCommentsPage)PopupNavigation.Instance.PopupStack.Last();
                // The popup binds to the observation's own Comments collection.
                Assert.Same(observation.Comments, app.OnMain(() => page.BindingContext));

                // The save control is the first tappable view inside CommentInput.
                var save = app.OnMain(() => page.FindByName<View>("CommentInput").Descendants().OfType<View>().First(v => v.GestureRecognizers.Count > 0));
                Flows.Tap(app, save);
                // Saving with an empty editor only raises the fill-all-fields alert.
                Assert.True(app.WaitUntil(() => app.Dialogs.Any(d => d.Title == AppResources.Comment && d.Message == AppResources.FillAllFields)));

                app.OnMain(() => page.FindByName<Editor>("commentEditor").Text = "Lovely painting");
                Flows.Tap(app, save);
                // A posted comment closes the popup and goes to the top of the list, signed with
                // the parent's first and last name from settings.
                Assert.True(app.WaitUntil(() => !PopupNavigation.Instance.PopupStack.Contains(page)));
                Assert.Equal("Lovely painting", observation.Comments[0].CommentDescription);
                var settings = app.OnMain(() => DatabaseManager.GetSettings());
                Assert.Equal(settings.UserFirstName + " " + settings.UserLastName, observation.Comments[0].CommentUserName);

                Refresh(app);
                // The server returns the new comment first as well.
                Assert.Equal("Lovely painting", app.OnMain(() => PortfolioViewModel.Instance.ObservationList.Single(o => o.ObsID == observation.ObsID).Comments[0].CommentDescription));
            }
        }

        [Fact]
        public void OfflineCommentsOnlyList()
        {
            using (var app = Flows.StartSignedIn())
            {
                var observation = First(app);
                app.SetConnected(false);
                Flows.Tap(app, Tappable(app, observation, null));
                Assert.True(app.WaitUntil(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is ObservationCommentsPage));
                var page = (ObservationCommentsPage)PopupNavigation.Instance.PopupStack.Last();
                // Offline, neither the author choice nor the comment input is shown.
                Assert.False(app.OnMain(() => page.FindByName<View>("AuthorChoice").IsVisible || page.FindByName<View>("CommentInput").IsVisible));
                // Closing the popup keeps it off the shared popup stack for later tests.
                app.RunOnMain(() => Rg.Plugins.Popup.Extensions.NavigationExtension.PopPopupAsync(page.Navigation)).Wait();
            }
        }

        [Fact]
        public void NextStepsAndAssessmentsOpenWithTheObservationsLists()
        {
            using (var app = Flows.StartSignedIn())
            {
                var observation = First(app);
                Flows.Tap(app, Tappable(app, observation, observation.NextStepsIcon));
                Assert.True(app.WaitUntil(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is ObservationNextStepPage));
                var nextSteps = PopupNavigation.Instance.PopupStack.Last();
                // Each popup binds to the observation's own list and is closed before the next one
                // opens.
                Assert.Same(observation.NextSteps, app.OnMain(() => nextSteps.BindingContext));
                app.RunOnMain(() => Rg.Plugins.Popup.Extensions.NavigationExtension.PopPopupAsync(nextSteps.Navigation)).Wait();

                Flows.Tap(app, Tappable(app, observation, observation.AssessmentsIcon));
                Assert.True(app.WaitUntil(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is ObservationAssessmentsPage));
                var assessments = PopupNavigation.Instance.PopupStack.Last();
                Assert.Same(observation.Assessments, app.OnMain(() => assessments.BindingContext));
                Assert.NotEmpty(observation.Assessments);
                app.RunOnMain(() => Rg.Plugins.Popup.Extensions.NavigationExtension.PopPopupAsync(assessments.Navigation)).Wait();
            }
        }

        [Fact]
        public void TappingAPhotoOpensItAndTappingAgainClosesIt()
        {
            using (var app = Flows.StartSignedIn())
            {
                var observation = First(app);
                var photo = observation.Medias.First();
                // The photo's ImageSource is set later, and it also serves as the key for finding
                // the image in the card.
                Assert.True(app.WaitUntil(() => photo.ImageSource != null));
                Flows.Tap(app, Tappable(app, observation, photo.ImageSource));
                Assert.True(app.WaitUntil(() => app.CurrentPage is ImageViewerPage));
                var viewer = (ImageViewerPage)app.CurrentPage;
                var image = app.OnMain(() => viewer.FindByName<Image>("ContentImage"));
                // The viewer shows a file whose path ends with the photo's thumbnail path.
                Assert.EndsWith(photo.PhotoThumbnailPath, app.OnMain(() => ((FileImageSource)image.Source).File));

                // Tapping the full image closes the viewer and returns to the list.
                Flows.Tap(app, image);
                Assert.True(app.WaitUntil(() => app.CurrentPage is ObservationListPage));
            }
        }
    }
}
