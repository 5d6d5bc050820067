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

            // The save button is shown only if the device is online when the page opens. The check
            // is not repeated later.
            if (CrossConnectivity.Current.IsConnected == true)
                SavePanel.IsVisible = true;
            else
                SavePanel.IsVisible = false;

            var settings = DatabaseManager.GetSettings();
            PrevNotificationFlag = settings.NotificationFlags;

            // Each box owns one bit, matching its StyleId in the XAML: observations 1, end of term
            // 2, the child's own entries 4, notices 8.
            check1.Checked = ((PrevNotificationFlag & (1)) != 0);
            check2.Checked = ((PrevNotificationFlag & (2)) != 0);
            check3.Checked = ((PrevNotificationFlag & (4)) != 0);
            check4.Checked = ((PrevNotificationFlag & (8)) != 0);

            // Rebuild the baseline from the four boxes so that stored bits above 8 are dropped.
            // Save then compares only bits 1, 2, 4 and 8, e.g. a stored 19 becomes 3.
            PrevNotificationFlag = (check1.Checked ? 1 : 0) + (check2.Checked ? 2 : 0) + (check3.Checked ? 4 : 0) + (check4.Checked ? 8 : 0);
        }

        private async void BackButton_Clicked(object sender, EventArgs args)
        {
            await Navigation.PopAsync();
        }

        void CheckButtonClicked(object sender, EventArgs args)
        {
        }

        /// <summary>
        /// Builds the new flag value the same way as the baseline, e.g. observations plus notices
        /// gives 9.
        /// </summary>
        async void SaveButtonClicked(object sender, EventArgs args)
        {
            NewNotificationFlag = (check1.Checked ? 1 : 0) + (check2.Checked ? 2 : 0) + (check3.Checked ? 4 : 0) + (check4.Checked ? 8 : 0);

            // If nothing changed, close the page without calling the server.
            if (NewNotificationFlag == PrevNotificationFlag)
            {
                await Navigation.PopAsync();
                return;
            }

            Dictionary<string, object> temp = new Dictionary<string, object>();
            temp.Add("NotificationValue", NewNotificationFlag);

            string str = JsonConvert.SerializeObject(temp, Formatting.Indented);

            App.showActivity("");

            // The continuation runs on the UI context so the alerts and navigation happen on the
            // main thread. The local setting is written only after the server reply has no "error"
            // key, so a failed call keeps the old flags.
            await NetHttp.Instance.CallPost("notificationsetting", str).ContinueWith(async (t) =>
            {
                App.hideActivity();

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
