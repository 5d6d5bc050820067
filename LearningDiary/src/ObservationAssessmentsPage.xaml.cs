/*
 * A popup page that shows a collection of observation assessments and closes itself through a back
 * button. Assigning Assessments makes that collection the page's binding context. Tapping a row
 * only clears the list selection.
 */
using System;
using System.Collections.ObjectModel;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LearningDiary
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class ObservationAssessmentsPage : PopupPage
    {
        private ObservableCollection<ObsAssessmentTable> _assessments;

        public ObservableCollection<ObsAssessmentTable> Assessments
        {
            get
            {
                return _assessments;
            }
            set
            {
                _assessments = value;
                // The collection itself, not the page, becomes the binding context, so XAML
                // bindings resolve against it, and assigning a new collection rebinds.
                BindingContext = _assessments;
            }
        }

        public ObservationAssessmentsPage ()
        {
            InitializeComponent ();
        }

        async void BackButton_Clicked (object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync ();
        }

        void Assessment_ItemTapped (object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            // A null item means nothing was tapped, so the selection is left alone.
            if (e.Item == null) {
                return;
            }
            ((ListView)sender).SelectedItem = null;
        }
    }
}
