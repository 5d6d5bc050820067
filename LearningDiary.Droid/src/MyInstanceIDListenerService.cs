/*
 * When Play Services signals that the instance ID token must be refreshed, OnTokenRefresh starts
 * RegistrationIntentService, which fetches a new token and creates a new notification hub client.
 */
using Android.App;
using Android.Content;
using Android.Util;
using Android.Gms.Gcm.Iid;

namespace LearningDiary.Droid
{
    [Service(Exported = false, Name = "com.interactive.learningdiary.MyInstanceIDListenerService"), IntentFilter(new[] { "com.google.android.gms.iid.InstanceID" })]
	public class MyInstanceIDListenerService : InstanceIDListenerService
	{
        const string TAG = "MyInstanceIDLS";
        public override void OnTokenRefresh()
        {
            var intent = new Intent(this, typeof(RegistrationIntentService));
            StartService(intent);
        }
    }
}
