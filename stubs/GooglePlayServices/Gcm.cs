// Stand-in for Google Cloud Messaging (Android.Gms.Gcm and Android.Gms.Gcm.Iid): instance-id
// tokens are issued here and kept in memory, and the host or a test delivers a push message to
// the app's listener service as the GCM receiver would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Gms.Gcm.Iid
{
    public class InstanceID
    {
        static readonly InstanceID instance = new InstanceID();
        readonly Dictionary<string, string> tokens = new Dictionary<string, string>();

        public static InstanceID GetInstance(Context context)
        {
            return instance;
        }

        /// <summary>
        /// The token of this sender and scope; a fresh random one when none is held.
        /// </summary>
        public string GetToken(string authorizedEntity, string scope, Bundle options)
        {
            lock (tokens)
            {
                string key = authorizedEntity + "|" + scope;
                string token;
                if (!tokens.TryGetValue(key, out token))
                {
                    token = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
                    tokens[key] = token;
                }
                return token;
            }
        }

        public void DeleteToken(string authorizedEntity, string scope)
        {
            lock (tokens)
            {
                tokens.Remove(authorizedEntity + "|" + scope);
            }
        }
    }

    public class InstanceIDListenerService : Service
    {
        public virtual void OnTokenRefresh()
        {
        }
    }
}

namespace Android.Gms.Gcm
{
    public static class GoogleCloudMessaging
    {
        public const string InstanceIdScope = "GCM";
    }

    public class GcmListenerService : Service
    {
        const string ReceiveAction = "com.google.android.c2dm.intent.RECEIVE";

        public virtual void OnMessageReceived(string from, Bundle data)
        {
        }

        /// <summary>
        /// Delivers a push message to the app: the app's listener service (the one whose intent
        /// filter takes the GCM receive action) is created and handed the message on the calling
        /// thread, as GCM does on a thread of its own.
        /// </summary>
        public static void Deliver(string from, Bundle data)
        {
            var type = ActivityThread.App.GetTypes().Single(t => typeof(GcmListenerService).IsAssignableFrom(t)
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(ReceiveAction)));
            var service = (GcmListenerService)ActivityThread.CreateService(type);
            service.OnMessageReceived(from, data);
        }
    }
}
