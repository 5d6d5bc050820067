// Stand-in for the Android support library (Android.Support.V4) as the app uses it: the
// notification builder and the in-process broadcast manager.
using Android.App;
using Android.Content;
using Android.Graphics;

namespace Android.Support.V4.App
{
    public static class NotificationCompat
    {
        public class Builder
        {
            readonly Notification notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder SetLargeIcon(Bitmap icon)
            {
                notification.LargeIcon = icon;
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                notification.SmallIcon = icon;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.Text = text;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                notification.AutoCancel = autoCancel;
                return this;
            }

            public Builder SetDefaults(int defaults)
            {
                notification.Defaults = defaults;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                notification.ContentIntent = intent;
                return this;
            }

            /// <summary>
            /// Each call returns the same Notification object, so later Set calls change
            /// notifications already built; Android's builder creates a new Notification on each
            /// call.
            /// </summary>
            public Notification Build()
            {
                return notification;
            }
        }
    }
}

namespace Android.Support.V4.Content
{
    public class LocalBroadcastManager
    {
        static readonly LocalBroadcastManager instance = new LocalBroadcastManager();

        public static LocalBroadcastManager GetInstance(Context context)
        {
            return instance;
        }

        /// <summary>
        /// Delivers to the receivers registered for the intent's action; the app registers none,
        /// so nothing receives it.
        /// </summary>
        public bool SendBroadcast(Intent intent)
        {
            return false;
        }
    }
}
