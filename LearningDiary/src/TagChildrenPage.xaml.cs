/*
 * Lets the user tick pupils from the full database list, in a mode set through PageOption. In
 * SelectTag mode, tapping keeps one pupil ticked at a time. Saving stores that pupil's ID as
 * LastViewedPupilID, reloads its observations when the ID changed, and swaps the root detail page
 * to a new ObservationListPage. In any other mode, the caller supplies a collection through
 * SelectedChildren, whose pupils are mirrored as ticks. Saving then refills that same collection
 * with the ticked pupils and closes the modal. Selection lives on each Pupil's IsSelected flag,
 * which the setters, tap handler and save handler all read or write.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using Xamarin.Forms;

namespace LearningDiary
{
    public partial class TagChildrenPage : LearningDiaryBasePage
    {
        /// <summary>
        /// Filled once in the constructor and used as the binding context; the IsSelected flags of
        /// its items are the page's whole selection state.
        /// </summary>
        ObservableCollection<Pupil> ChildrenItems = new ObservableCollection<Pupil>();
        ObservableCollection<Pupil> _selectedChildren;

        public ObservableCollection<Pupil> SelectedChildren
        {
            get
            {
                return _selectedChildren;
            }
            set
            {
                // Assigning re-ticks the list to match the new collection; assigning null leaves
                // the current ticks as they are.
                _selectedChildren = value;
                updateCheckStatus();
            }
        }

        /// <summary>
        /// The field default does not call UpdatePageOption, so the title, ticks and back button
        /// change only when PageOption is assigned.
        /// </summary>
        private ChildrenPageOption _pageOption = ChildrenPageOption.SelectTag;
        public ChildrenPageOption PageOption
        {
            get
            {
                return _pageOption;
            }
            set
            {
                _pageOption = value;
                UpdatePageOption();
            }
        }

        public TagChildrenPage()
        {
            InitializeComponent();

            foreach (Pupil child in DatabaseManager.GetAllPupils())
            {
                ChildrenItems.Add(child);
            }

            BindingContext = ChildrenItems;
        }

        void UpdatePageOption()
        {
            if (PageOption == ChildrenPageOption.SelectTag)
            {
                TitleLabel.Text = LearningDiary.Resources.AppResources.SelectChild;

                //Update the currently selected child
                int lastViewedPupilID = DatabaseManager.GetSettings().LastViewedPupilID;
                // Ticks the pupil whose ID equals the stored LastViewedPupilID and clears every
                // other pupil.
                foreach (Pupil child in ChildrenItems)
                {
                    if (child.PupilID == lastViewedPupilID)
                    {
                        child.IsSelected = true;
                    }
                    else
                    {
                        child.IsSelected = false;
                    }
                }

                backButton.IsVisible = false;
            }
        }

        async void BackButton_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        async void saveButton_Clicked(object sender, EventArgs e)
        {
            // Ticked pupils are taken in list order, so in SelectTag mode the first one is the
            // pupil that gets saved.
            Pupil[] checkedPupils = ChildrenItems.Where(x => x.IsSelected == true).ToArray();
            if (PageOption != ChildrenPageOption.SelectTag)
            {
                // Requires SelectedChildren to have been assigned first; it is emptied and
                // refilled in place, so whoever passed the collection sees the new picks.
                SelectedChildren.Clear();
                foreach (var item in checkedPupils)
                {
                    SelectedChildren.Add(item);
                }

                await Navigation.PopModalAsync();
            }
            else
            {
                //At least one child must be selected.
                if (checkedPupils.Length > 0)
                {
                    Settings settings = DatabaseManager.GetSettings();

                    //This will have to be changed if multiple children can be tagged on a video.
                    int lastViewedPupilID = checkedPupils[0].PupilID;

                    // Settings are saved and observations reloaded only when the chosen pupil
                    // differs from the stored one; otherwise the list page is just rebuilt.
                    if (settings.LastViewedPupilID != checkedPupils[0].PupilID)
                    {
                        settings.LastViewedPupilID = lastViewedPupilID;

                        DatabaseManager.SaveSettings(settings);

                        App.showActivity(LearningDiary.Resources.AppResources.PreparingPortfolio);
                        // Awaited so the new list page is created only after the reload finishes,
                        // while the activity indicator is showing.
                        await PortfolioViewModel.Instance.ReadObservationsForPupil(lastViewedPupilID);
                        App.hideActivity();

                        var newObservationListPage = new ObservationListPage();
                        App.rootPage.Detail = new NavigationPage(newObservationListPage);
                    }
                    else
                    {
                        var newObservationListPage = new ObservationListPage();
                        App.rootPage.Detail = new NavigationPage(newObservationListPage);
                    }
                }
                else
                {
                    await DisplayAlert(LearningDiary.Resources.AppResources.SelectChild, LearningDiary.Resources.AppResources.AtLeastSelectOneChild, LearningDiary.Resources.AppResources.Ok);
                }
            }
        }

        void PupilItemTapped(object sender, ItemTappedEventArgs e)
        {
            Pupil selectedPupil = e.Item as Pupil;

            // A tap toggles the pupil unless it is the only ticked one. With pupils 3 and 5
            // ticked, tapping 5 leaves [3] in selectedIDs, so 5 is unticked. Tapping 3 next leaves
            // the list empty, so 3 stays ticked.
            bool isSelected = true;
            var selectedChildren = ChildrenItems.Where(x => x.IsSelected == true).ToArray();
            var selectedIDs = selectedChildren.Select(x => x.PupilID).ToList();

            if (selectedPupil.IsSelected == true)
            {
                //Remove to see if this is the last item being unchecked.
                selectedIDs.Remove(selectedPupil.PupilID);
                if (selectedIDs.Count == 0)
                {
                    isSelected = false;
                }
            }
            else if (PageOption == ChildrenPageOption.SelectTag)
            {
                //Only 1 child may be selected in this mode
                foreach (var child in selectedChildren)
                {
                    // Clears the other ticks before the toggle below ticks the tapped pupil.
                    child.IsSelected = false;
                }
            }

            if (isSelected == true)
            {
                selectedPupil.IsSelected = !selectedPupil.IsSelected;
            }

            (sender as ListView).SelectedItem = null;
        }

        void updateCheckStatus()
        {
            if (SelectedChildren == null)
            {
                return;
            }

            // Matching is by PupilID rather than by reference, so the supplied pupils need not be
            // the same objects as those in ChildrenItems.
            int[] selectedPupilIDs = SelectedChildren.Select(x => x.PupilID).ToArray();

            foreach (var pupil in ChildrenItems)
            {
                if (selectedPupilIDs.Contains(pupil.PupilID))
                {
                    pupil.IsSelected = true;
                }
                else
                {
                    pupil.IsSelected = false;
                }
            }
        }
    }
}
