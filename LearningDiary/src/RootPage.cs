/*
 * Builds the app's master-detail shell from the stored pupils and settings: the menu goes in the
 * master, and the detail is either the portfolio or the child picker. Menu taps go through
 * MenuItemSelected to NavigateTo. That method replaces the detail, forwards photo and video items
 * to the current page, or signs out by clearing settings and the access token.
 */
using System;
using System.Linq;
using LearningDiary.Resources;
using Xamarin.Forms;

namespace LearningDiary
{
    /// <summary>
    /// The main page: the menu of MenuViewModel as master, and the last viewed pupil's portfolio
    /// (or the child selection when several pupils have none chosen yet) as detail.
    /// </summary>
    public class RootPage : MasterDetailPage
    {
        readonly ListView menuListView;

        public RootPage()
        {
            var pupils = DatabaseManager.GetAllPupils();
            var settings = DatabaseManager.GetSettings();

            // With one pupil there is nothing to choose, so that pupil is remembered as viewed.
            if (pupils.Count == 1 && settings.LastViewedPupilID != pupils[0].PupilID)
            {
                settings.LastViewedPupilID = pupils[0].PupilID;
                DatabaseManager.SaveSettings(settings);
            }

            // Passes true only when there are at least two pupils.
            var menu = new MenuViewModel(pupils.Count > 1);

            menuListView = new ListView
            {
                ItemsSource = menu.MenuList,
                BackgroundColor = Color.FromHex("#0066CC"),
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = new DataTemplate(() =>
                {
                    var cell = new ImageCell { TextColor = Color.White };
                    cell.SetBinding(ImageCell.ImageSourceProperty, "IconName");
                    cell.SetBinding(TextCell.TextProperty, "Name");
                    return cell;
                })
            };
            menuListView.ItemSelected += MenuItemSelected;

            Master = new ContentPage
            {
                Title = "Menu",
                BackgroundColor = Color.FromHex("#0066CC"),
                Content = menuListView
            };

            // A remembered pupil that is still stored opens the portfolio. Otherwise the child
            // picker opens, for example with no pupils, or with several pupils and none chosen.
            // With exactly one pupil the step above has already saved it, so the portfolio always
            // opens.
            if (pupils.Any(p => p.PupilID == settings.LastViewedPupilID))
            {
                Detail = new NavigationPage(new ObservationListPage());
            }
            else
            {
                Detail = new NavigationPage(new TagChildrenPage { PageOption = ChildrenPageOption.SelectTag });
            }
        }

        void MenuItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as MenuModel;
            if (item == null)
                return;

            // Clearing the selection lets the same item be tapped again. It raises ItemSelected
            // with null, which the check above ignores.
            menuListView.SelectedItem = null;
            NavigateTo(item);
        }

        /// <summary>
        /// Closes the menu and carries out its item: a TargetType opens as the detail, the others
        /// act by name.
        /// </summary>
        public async void NavigateTo(MenuModel menu)
        {
            // Hides the menu first, whichever item was chosen.
            IsPresented = false;

            if (menu.TargetType != null)
            {
                // The target type must be a Page with a parameterless constructor. Each tap builds
                // a fresh page and navigation stack.
                Detail = new NavigationPage((Page)Activator.CreateInstance(menu.TargetType));
                return;
            }

            // The photo and video items call into this page, so they act on whatever page is
            // showing at the top of the detail.
            var currentPage = (Detail as NavigationPage)?.CurrentPage as LearningDiaryBasePage;

            // Items are told apart by their localised display text, so menu names must be the same
            // AppResources strings, read in the same culture.
            if (menu.Name == AppResources.SelectChild)
            {
                Detail = new NavigationPage(new TagChildrenPage { PageOption = ChildrenPageOption.SelectTag });
            }
            else if (menu.Name == AppResources.TakePhoto)
            {
                await currentPage.CameraButtonClicked(this, EventArgs.Empty);
            }
            else if (menu.Name == AppResources.TakeVideo)
            {
                await currentPage.VideoButtonClicked(this, EventArgs.Empty);
            }
            else if (menu.Name == AppResources.SignOut)
            {
                // Deleting the settings drops the stored PIN and the last viewed pupil. Replacing
                // MainPage discards the whole shell and its navigation stack.
                var settings = DatabaseManager.GetSettings();
                if (settings != null)
                    DatabaseManager.DeleteSettings(settings);

                NetHttp.Instance.AccessToken = null;
                Application.Current.MainPage = new NavigationPage(new PinCodeEntryPage());
            }
        }
    }
}
