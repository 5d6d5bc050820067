/*
 * Obtains a GCM registration token on a worker thread and prepares a notification hub client for
 * it. OnHandleIntent deletes any existing token and requests a new one. It keeps the token and a
 * NotificationHub in static fields and records success or failure in the "sentTokenToServer"
 * preference. In either case it then broadcasts "registrationComplete" locally. The static
 * SubscribeTopics and UnSubscribeTopics rely on those fields: the first replaces the token's hub
 * registrations with one tagged with TOPICS, and the second removes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Gms.Gcm.Iid;
using Android.Gms.Gcm;
using Android.Util;
using Android.Support.V4.Content;
using Android.Preferences;
using WindowsAzure.Messaging;

namespace LearningDiary.Droid
{
    /// <summary>
    /// As an IntentService, each start request is handled in turn on a background thread, so the
    /// blocking token calls do not run on the UI thread.
    /// </summary>
    [Service(Exported = false, Name = "com.interactive.learningdiary.RegistrationIntentService")]
	public class RegistrationIntentService : IntentService
    {
        const string ListenConnectionString = "Endpoint=sb://notification-namespace.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<your-shared-access-key>";
        const string NotificationHubName = "ildnotificationhub";
        public const string GCM_SENDER_ID = "<your-gcm-sender-id>";
        const string TAG = "RegistrationIntentService";

        /// <summary>
        /// Null until SendRegistrationToServer first runs; the topic methods pass it to the hub.
        /// </summary>
        public static string NotificationToken;

        /// <summary>
        /// Static and shared: its current contents become the tags of the next Register call.
        /// </summary>
        public static List<string> TOPICS = new List<string>();
        public static NotificationHub _hub;
        BroadcastReceiver mRegistrationBroadcastReceiver;
        public RegistrationIntentService() : base("RegistrationIntentService") { }

        protected override void OnHandleIntent(Intent intent)
        {
            var sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(this);
            mRegistrationBroadcastReceiver = new BroadcastReceiver();
            // When the service was started with the "SubScribe" action, the handler drops every
            // registration and replaces TOPICS with the single subTopic extra; a blank topic
            // leaves the token with no registration at all.
            mRegistrationBroadcastReceiver.Receive += async (s, e) =>
            {
                if (intent.Action == "SubScribe")
                {
                    await UnSubscribeTopics(NotificationToken);
                    TOPICS.Clear();
                    string topic = intent.GetStringExtra("subTopic");
                    if (!string.IsNullOrWhiteSpace(topic))
                    {
                        TOPICS.Add(topic);
                        await SubscribeTopics(NotificationToken);
                    }
                }
            };

            try
            {
                lock (TAG)
                {
                    var instanceID = InstanceID.GetInstance(this);
                    // The old token is deleted first so that GetToken issues a new one instead of
                    // returning the cached one.
                    instanceID.DeleteToken(GCM_SENDER_ID, GoogleCloudMessaging.InstanceIdScope);

                    var token = instanceID.GetToken(GCM_SENDER_ID, GoogleCloudMessaging.InstanceIdScope, null);
                    SendRegistrationToServer(token);
                    // Reached only if getting the token and creating the hub did not throw; any
                    // failure jumps to the catch, which stores false instead.
                    sharedPreferences.Edit().PutBoolean("sentTokenToServer", true).Apply();
                }
            }
            catch (Exception e)
            {
                Android.Util.Log.Debug(TAG, "Failed to complete token refresh", e);
                sharedPreferences.Edit().PutBoolean("sentTokenToServer", false).Apply();
            }
            // Sent on both paths, so listeners learn that the attempt ended whether it succeeded
            // or failed.
            var registrationComplete = new Intent("registrationComplete");

            LocalBroadcastManager.GetInstance(this).SendBroadcast(registrationComplete);
        }

        private void SendRegistrationToServer(string token)
        {
            Log.Info(TAG, "GCM Registration Token: " + token);
            NotificationToken = token;
            _hub = new NotificationHub(NotificationHubName, ListenConnectionString, Application.Context);
        }

        public static async Task SubscribeTopics(string token)
        {
            await Task.Run(() =>
            {
                try
                {
                    // Unregistering first leaves the token with exactly one registration carrying
                    // the current TOPICS; any exception, including one from calling before _hub is
                    // set, is swallowed, so the returned task always completes without error.
                    _hub.UnregisterAll(token);
                    _hub.Register(token, TOPICS.ToArray());
                }
                catch (Exception) { }
            });
        }

        public static async Task UnSubscribeTopics(string token)
        {
            await Task.Run(() =>
            {
                try
                {
                    // As in SubscribeTopics, errors are swallowed, so callers cannot tell whether
                    // the registrations were actually removed.
                    _hub.UnregisterAll(token);
                }
                catch (Exception) { }
            });
        }
    }
}
