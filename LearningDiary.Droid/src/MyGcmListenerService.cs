/*
 * Receives GCM downstream messages and shows each one as a system notification. OnMessageReceived
 * reads the "message" entry of the data bundle and passes it, with a fixed title, to
 * SendNotification. That method builds a notification that opens MainActivity, plays the default
 * sound and vibration, and is dismissed when tapped. It posts the notification under a random ID.
 */
using System;
using System.Linq;
using System.Text;

using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Util;
using Android.Gms.Gcm;
using Android.Support.V4.App;
using Android.Graphics;

namespace LearningDiary.Droid
{
    /// <summary>
    /// Not exported, so other apps cannot start it directly; the filter delivers the GCM RECEIVE
    /// action to it.
    /// </summary>
    [Service(Exported = false, Name = "com.interactive.learningdiary.MyGcmListenerService"), IntentFilter(new[] { "com.google.android.c2dm.intent.RECEIVE" })]
    public class MyGcmListenerService : GcmListenerService
    {
        // Static so that one generator serves every message, giving varied IDs across calls.
        private static readonly Random _random = new Random();
        private const string TAG = "MyGcmListenerService";

        public override void OnMessageReceived(string from, Bundle data)
        {
            // Bundle.GetString returns null when the key is absent, in which case the notification
            // shows only the title.
            string message = data.GetString("message");
            SendNotification("ILD Parent", message);
        }

        // Create and show a simple notification containing the received GCM message.
        private void SendNotification(string title, string body)
        {
            var intent = new Intent(this, typeof(MainActivity));
            // ClearTop makes a running MainActivity come to the front with the activities above it
            // closed, instead of a second copy being stacked.
            intent.AddFlags(ActivityFlags.ClearTop);
            // Every notification shares the pending intent of request code 0, so it stays usable
            // after another notification has been tapped.
            var pendingIntent = PendingIntent.GetActivity(this, 0 /* Request code */, intent,
                PendingIntentFlags.UpdateCurrent);
            
            var notificationBuilder = new NotificationCompat.Builder(this)
                                        .SetLargeIcon(BitmapFactory.DecodeResource(this.Resources, Resource.Drawable.notification))
                                        .SetSmallIcon(Resource.Drawable.small)
                                        .SetContentTitle(title)
                                        .SetContentText(body)
                                        .SetAutoCancel(true)
                                        .SetDefaults(((int)NotificationDefaults.Sound | (int)NotificationDefaults.Vibrate))
                                        .SetContentIntent(pendingIntent);

            var notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
            // A distinct ID per notification keeps earlier ones on screen; if a random value
            // repeats, the new notification replaces the older one with that ID.
            notificationManager.Notify(Math.Abs(_random.Next()), notificationBuilder.Build());
        }
    }
}
