/*
 * Shows a popup with the comments on one observation and lets the user add one, written either as
 * the parent or as the pupil. The constructor binds the caller's comment collection and hides the
 * author choice and input when App.IsConnected reports no connection. Saving checks the editor
 * text. PostComment then adds the new comment to the top of that collection and sends it to the
 * "/myvoice" endpoint, and the popup closes. The parent and child buttons set the mode that
 * PostComment reads.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LearningDiary
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ObservationCommentsPage : PopupPage
    {
        /// <summary>
        /// Holds the caller's own collection, so an insert here also updates anything else bound to
        /// it.
        /// </summary>
        private readonly ObservableCollection<ObsCommentTable> _comments;

        /// <summary>
        /// The caller must set ObservationID, PupilID and PupilName before saving, because
        /// PostComment copies them into the local record and the request body.
        /// </summary>
        public int ObservationID;
        public int PupilID;
        public string PupilName;

        /// <summary>
        /// Holds the enum's default value until parent or child is tapped.
        /// </summary>
        private CommentWriteMode CommentMode;

        public ObservationCommentsPage(ObservableCollection<ObsCommentTable> comments)
        {
            InitializeComponent();

            _comments = comments;

            if (Device.OS == TargetPlatform.Android)
            {
                CommentList.InputTransparent = true;
            }

            if (!App.IsConnected())
            {
                AuthorChoice.IsVisible = false;
                CommentInput.IsVisible = false;
            }

            this.BindingContext = _comments;
        }

        async void BackButton_Clicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PopPopupAsync();
        }

        async void SaveButton_Clicked(System.Object sender, System.EventArgs e)
        {
            // Empty or whitespace-only text shows an alert and returns, so the popup stays open
            // and nothing is sent.
            if (string.IsNullOrWhiteSpace(commentEditor.Text))
            {
                await DisplayAlert(LearningDiary.Resources.AppResources.Comment, LearningDiary.Resources.AppResources.FillAllFields, LearningDiary.Resources.AppResources.Ok);
                return;
            }

            App.showActivity(LearningDiary.Resources.AppResources.Sending);

            await PostComment();

            App.hideActivity();

            await Navigation.PopPopupAsync();
        }

        void Comment_ItemTapped(System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            // Clearing the selection lets the same row be tapped again.
            if (sender is ListView listView)
                listView.SelectedItem = null;
        }

        async Task PostComment()
        {
            Settings settings = DatabaseManager.GetSettings();

            var comment = commentEditor.Text;

            ObsCommentTable commentTable = new ObsCommentTable
            {
                CommentPupilID = PupilID,
                CommentObsID = ObservationID
            };

            string currentDate = ToStringWithOrdinal(DateTime.Now);
            commentTable.CommentDate = currentDate;
            // Any mode other than WrittenChild sends type 2. Only WrittenChild changes it to 3.
            var voiceTypeID = 2;

            if (CommentMode == CommentWriteMode.WrittenChild)
            {
                voiceTypeID = 3;
                // If no author button was tapped, CommentUserName is never assigned.
                commentTable.CommentUserName = PupilName;
            }
            else if (CommentMode == CommentWriteMode.WrittenParent)
            {
                commentTable.CommentUserName = settings.UserFirstName + " " + settings.UserLastName;
            }

            commentTable.CommentDescription = comment;

            // Index 0 puts the newest comment first. The local list changes before the request is
            // sent.
            _comments.Insert(0, commentTable);

            var pupil = DatabaseManager.GetPupilByPupilID(PupilID);
            // VoiceDate uses the yyyy-MM-dd form, while the local record keeps the ordinal display
            // string from ToStringWithOrdinal.
            var data = new Dictionary<string, object>
            {
                ["VoiceComment"] = comment,
                ["ParentGUID"] = settings.UserGUID,
                ["BranchKey"] = pupil.BranchKey,
                ["VoiceDate"] = DateTime.Now.ToString("yyyy-MM-dd"),
                ["VoiceTypeID"] = voiceTypeID,
                ["VoicePupilID"] = PupilID,
                ["VoiceObsID"] = ObservationID
            };
            string postBodyString = Newtonsoft.Json.JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.Indented);
            await NetHttp.Instance.CallPost("/myvoice", postBodyString);

            // Clearing the editor runs only after the awaited POST returns.
            commentEditor.Text = string.Empty;
        }

        void parent_Clicked(System.Object sender, System.EventArgs e)
        {
            // Blue marks the selected author and gray the other one.
            parentBorder.BackgroundColor = Color.Blue;
            childBorder.BackgroundColor = Color.Gray;

            CommentMode = CommentWriteMode.WrittenParent;
        }

        void child_Clicked(System.Object sender, System.EventArgs e)
        {
            parentBorder.BackgroundColor = Color.Gray;
            childBorder.BackgroundColor = Color.Blue;

            CommentMode = CommentWriteMode.WrittenChild;
        }

        /// <summary>
        /// Picks the suffix from the day of the month alone. For example, day 22 matches "nd", day
        /// 23 matches "rd", and days 11 to 13 fall to the default "th". The month abbreviation
        /// follows the current culture.
        /// </summary>
        public static String ToStringWithOrdinal(DateTime d)
        {
            switch (d.Day)
            {
                case 1:
                case 21:
                case 31:
                    return d.ToString("MMM d'st' yyyy");
                case 2:
                case 22:
                    return d.ToString("MMM d'nd' yyyy");
                case 3:
                case 23:
                    return d.ToString("MMM d'rd' yyyy");
                default:
                    return d.ToString("MMM d'th' yyyy");
            }
        }
    }
}
