/*
 * Preferences menu page: each button pushes the matching settings page onto the current navigation
 * stack, so back returns here.
 */
using System;
using Xamarin.Forms;

namespace LearningDiary
{
    public partial class MyPreferencesPage : LearningDiaryBasePage
    {
        public MyPreferencesPage()
        {
            InitializeComponent();
        }

        async void MyDetailsClicked(object sender, EventArgs args)
        {
            await Navigation.PushAsync(new MyDetailsPage());
        }

        async void MyNotificationsClicked(object sender, EventArgs args)
        {
            // iOS gets its own notifications page; every other platform gets MyNotificationsPage.
            if (Device.RuntimePlatform == Device.iOS)
                await Navigation.PushAsync(new MyIOSNotificationsPage());
            else
                await Navigation.PushAsync(new MyNotificationsPage());
        }

        async void ChangePinClicked(object sender, EventArgs args)
        {
            await Navigation.PushAsync(new ChangePINPage());
        }
    }
}
