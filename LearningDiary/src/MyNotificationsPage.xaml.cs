/*
 * Lets the user turn four notification kinds on or off, each checkbox standing for one bit (1, 2,
 * 4, 8) of a single integer. The constructor loads the stored integer from local settings, sets
 * the checkboxes and records the starting value. Saving rebuilds the integer and, if it changed,
 * posts it to the server, writing it to local settings only after a reply without an error.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Plugin.Media.Abstractions;
using Plugin.Media;
using XLabs.Forms.Controls;

using Xamarin;
using LearningDiary.Resources;

using Newtonsoft.Json;
using System.Net.Http;
using Acr.UserDialogs;
using Plugin.Connectivity;

using System.Linq.Expressions;
namespace LearningDiary
{
    public partial class MyNotificationsPage : LearningDiaryBasePage
    {
        int PrevNotificationFlag;
        int NewNotificationFlag;

        public MyNotificationsPage ()
		{
			InitializeComponent ();

            Title = AppResources.MyNotifications;
            TitleLabel.Text = AppResources.MyNotifications;
            SubTitle.Text = " > " + AppResources.MyPreferences + " > " + AppResources.MyNotifications;

            BindingContext = new MyPreferencesViewModel();

            // Connectivity is checked once, when the page is built, so the save panel does not
            // react to later connection changes.
            if (CrossConnectivity.Current.IsConnected == true)
                SavePanel.IsVisible = true;
            else
                SavePanel.IsVisible = false;

            var settings = DatabaseManager.GetSettings();
            PrevNotificationFlag = settings.NotificationFlags;

            newObservationsCheck.Checked = ((PrevNotificationFlag & (1)) != 0);
            endOfTermCheck.Checked = ((PrevNotificationFlag & (2)) != 0);
            myVoiceCheck.Checked = ((PrevNotificationFlag & (4)) != 0);
            schoolNotificationCheck.Checked = ((PrevNotificationFlag & (8)) != 0);

            // Rebuilding from the checkboxes keeps only the four known bits, so a stored 17
            // becomes 1 and the unchanged check in save compares like with like.
            PrevNotificationFlag = (newObservationsCheck.Checked ? 1 : 0) + (endOfTermCheck.Checked ? 2 : 0) + (myVoiceCheck.Checked ? 4 : 0) + (schoolNotificationCheck.Checked ? 8 : 0);
        }

        private async void BackButton_Clicked(object sender, EventArgs args)
        {
            await Navigation.PopAsync();
        }

        void CheckButtonClicked(object sender, EventArgs args)
        {
        }

        async void SaveButtonClicked(object sender, EventArgs args)
        {
            // For example, new observations and my voice checked gives 1 + 4 = 5.
            NewNotificationFlag = (newObservationsCheck.Checked ? 1 : 0) + (endOfTermCheck.Checked ? 2 : 0) + (myVoiceCheck.Checked ? 4 : 0) + (schoolNotificationCheck.Checked ? 8 : 0);

            // If nothing changed, no request is sent.
            if (NewNotificationFlag == PrevNotificationFlag)
            {
                await Navigation.PopAsync();
                return;
            }

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("NotificationValue", NewNotificationFlag);

            string json = JsonConvert.SerializeObject(parameters, Formatting.Indented);

            App.showActivity("");

            // The continuation runs on the UI synchronization context, so alerts and navigation
            // happen on the UI thread.
            await NetHttp.Instance.CallPost("notificationsetting", json).ContinueWith(async (t) =>
            {
                App.hideActivity();

                // On error the page stays open and local settings keep their old value.
                if (t.Result.ContainsKey("error"))
                {
                    await DisplayAlert(AppResources.Failed, "", AppResources.Ok);
                }
                else
                {
                    var settings = DatabaseManager.GetSettings();
                    settings.NotificationFlags = NewNotificationFlag;
                    DatabaseManager.SaveSettings(settings);

                    await DisplayAlert(AppResources.Notifications, AppResources.NotificationSettingsChanged, AppResources.Ok);

                    await Navigation.PopAsync();
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
	}
}
