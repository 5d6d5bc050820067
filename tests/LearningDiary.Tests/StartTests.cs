/*
 * Checks what a start shows and sets up. With a connection only the sign-in panel is visible on
 * the PIN page, and without one only the offline panel is. A first start also registers the
 * Android implementations with DependencyService and creates the database file and the
 * ILDDirectory folder in the app's documents folder.
 */
using System.IO;
using LearningDiary.Droid;
using Xamarin.Forms;
using Xunit;

namespace LearningDiary.Tests
{
    /// <summary>
    /// Start: the first page, the platform implementations and the app's files.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void FirstStartOffersSignInOnly()
        {
            using (var app = AppHarness.Start())
            {
                // A first start with no stored account still opens PinCodeEntryPage, with the PIN
                // group and the register button hidden.
                Assert.IsType<PinCodeEntryPage>(app.CurrentPage);
                Assert.False(app.OnMain(() => app.Named<StackLayout>("pinGroup").IsVisible));
                Assert.False(app.OnMain(() => app.Named<Button>("btnRegister").IsVisible));
                Assert.True(app.OnMain(() => app.Named<StackLayout>("signInPanel").IsVisible));
                Assert.False(app.OnMain(() => app.Named<StackLayout>("noInternetPanel").IsVisible));

                Assert.IsType<SQLite_Droid>(DependencyService.Get<ISQLite>());
                Assert.IsType<Localize>(DependencyService.Get<ILocalize>());
                Assert.IsType<LearningDiary.Droid.MediaManager>(DependencyService.Get<IMediaManager>());
                Assert.True(File.Exists(Path.Combine(app.Documents, "ILDSQLite.db3")));
                Assert.True(Directory.Exists(Path.Combine(app.Documents, "ILDDirectory")));
            }
        }

        [Fact]
        public void OfflineStartShowsTheOfflinePanel()
        {
            using (var app = AppHarness.Start(connected: false))
            {
                Assert.IsType<PinCodeEntryPage>(app.CurrentPage);
                Assert.True(app.OnMain(() => app.Named<StackLayout>("noInternetPanel").IsVisible));
                Assert.False(app.OnMain(() => app.Named<StackLayout>("signInPanel").IsVisible));
            }
        }
    }
}
