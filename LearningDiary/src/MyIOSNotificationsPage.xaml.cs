/*
 * Shows four notification toggles driven by a bit flag stored in local settings. Saving posts the
 * new flag to the "notificationsetting" endpoint, and on success writes it to local settings and
 * leaves the page. An unchanged flag skips the request.
 */
using LearningDiary.Resources;
using Newtonsoft.Json;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LearningDiary
{
	public partial class MyIOSNotificationsPage : LearningDiaryBasePage
	{
		/// <summary>
		/// Flag loaded from local settings at construction; save compares against it.
		/// </summary>
		int PrevNotificationFlag;
		int NewNotificationFlag;

		public MyIOSNotificationsPage ()
		{
			InitializeComponent ();
            Title = AppResources.MyNotifications;

			TitleLabel.Text = AppResources.MyNotifications;
			SubTitle.Text = " > " + AppResources.MyPreferences + " > " + AppResources.MyNotifications;
			BindingContext = new MyPreferencesViewModel();
			App.IsConnected();
			// Connectivity is read once here, so the save controls keep this visibility for the
			// page's lifetime.
			SavePanel.IsVisible = CrossConnectivity.Current.IsConnected;
			if (Device.OS == TargetPlatform.Windows) {
				// On Windows the custom title bar is hidden and its grid row collapsed, and a
				// separate save button follows the save panel's visibility.
				TitleBar.IsVisible = false;
				ContentGrid.RowDefinitions [0].Height = 0;
				WindowsSaveButton.IsVisible = SavePanel.IsVisible;
			}

			Settings _settings = DatabaseManager.GetSettings();
			PrevNotificationFlag = _settings.NotificationFlags;

			// Each toggle reads one bit, so a stored flag of 10 turns on endOfTermCheck and
			// schoolNotificationCheck only.
			newObservationsCheck.IsToggled = ((PrevNotificationFlag & 0x1) != 0);
			endOfTermCheck.IsToggled = ((PrevNotificationFlag & 0x2) != 0);
			myVoiceCheck.IsToggled = ((PrevNotificationFlag & 0x4) != 0);
			schoolNotificationCheck.IsToggled = ((PrevNotificationFlag & 0x8) != 0);
		}

		async void BackButton_Clicked(object sender, EventArgs args)
		{
			try
			{
				await Navigation.PopAsync();
			}
			catch (Exception) { }
		}
		private void CheckButtonClicked(object sender, EventArgs args)
		{
		}

		async void SaveButtonClicked(object sender, EventArgs args) 
		{
			// Bit layout: newObservationsCheck=1, endOfTermCheck=2, myVoiceCheck=4,
			// schoolNotificationCheck=8, matching the masks read in the constructor;
			// newObservationsCheck and myVoiceCheck on gives 5.
			NewNotificationFlag = (newObservationsCheck.IsToggled ? 1 : 0) + (endOfTermCheck.IsToggled ? 2 : 0) + (myVoiceCheck.IsToggled ? 4 : 0) + (schoolNotificationCheck.IsToggled ? 8 : 0);
			// With nothing changed, no request is sent and the page just closes.
			if (NewNotificationFlag == PrevNotificationFlag)
			{
				await Navigation.PopAsync();
				return;
			}
			Dictionary<string, object> requestDict = new Dictionary<string, object> { 
				{"NotificationValue", NewNotificationFlag }
				};
			var query = JsonConvert.SerializeObject(requestDict, Formatting.Indented);
			App.showActivity("");
			// The continuation runs on the captured synchronization context, so the alerts and
			// navigation happen on the UI thread.
			await NetHttp.Instance.CallPost("notificationsetting", query).ContinueWith(
				async (t) => {
					App.hideActivity();
					// A response with an "error" key leaves local settings untouched and keeps the
					// page open.
					if (t.Result.ContainsKey("error")) {
						await DisplayAlert(AppResources.Failed, AppResources.AnErrorOccurred, AppResources.Ok);
					} else {
						// Local settings are updated only after the server accepts the value,
						// keeping both in step.
						Settings _settings = DatabaseManager.GetSettings();
						_settings.NotificationFlags = NewNotificationFlag;
						DatabaseManager.SaveSettings (_settings);
						await DisplayAlert(AppResources.Notifications, AppResources.NotificationSettingsChanged, AppResources.Ok);
						await Navigation.PopAsync ();
					}
				}, TaskScheduler.FromCurrentSynchronizationContext());
		}
	}
}
