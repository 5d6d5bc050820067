// Stand-in for Azure Notification Hubs (WindowsAzure.Messaging): a device's registrations, a
// token with its tags, are kept in memory, where a test can read them.
using System;
using System.Collections.Concurrent;
using Android.Content;

namespace WindowsAzure.Messaging
{
    public class NotificationHub
    {
        readonly string hubName;

        public NotificationHub(string notificationHubPath, string connectionString, Context context)
        {
            hubName = notificationHubPath;
        }

        /// <summary>
        /// The registered tokens, each with its tags.
        /// </summary>
        public static ConcurrentDictionary<string, string[]> Registrations { get; } = new ConcurrentDictionary<string, string[]>();

        public void Register(string token, params string[] tags)
        {
            Registrations[token] = tags;
            Console.WriteLine("[hub] " + hubName + " registered " + token + ": " + string.Join(", ", tags));
        }

        public void UnregisterAll(string token)
        {
            string[] tags;
            Registrations.TryRemove(token, out tags);
        }
    }
}
