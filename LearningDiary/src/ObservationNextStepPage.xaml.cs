/*
 * Shows observation next steps in a popup: assigning NextSteps binds the page to that collection,
 * the back button closes the popup, and tapped rows are deselected.
 */
using System;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Rg.Plugins.Popup.Extensions;

namespace LearningDiary
{
    public partial class ObservationNextStepPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        private ObservableCollection<ObsNextStepTable> _nextSteps;

        public ObservableCollection<ObsNextStepTable> NextSteps
        {
            get
            {
                return _nextSteps;
            }
            set
            {
                _nextSteps = value;
                // Bindings on this page resolve against the collection itself rather than against
                // the page.
                this.BindingContext = _nextSteps;
            }
        }

        public ObservationNextStepPage()
        {
            InitializeComponent();
        }

        async void BackButton_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync();
        }

        void NextStep_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            // Resetting SelectedItem to null keeps a tapped row from staying highlighted.
            if (e.Item == null)
                return;

            ((ListView)sender).SelectedItem = null;
        }
    }
}
