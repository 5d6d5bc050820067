/*
 * Checks push notifications on a signed-in device. The registration service must hold a token, the
 * notification hub must register that token with a tag built from the stored user GUID, and a
 * pushed message must appear as a notification with the app's title.
 */
using System.Linq;
using LearningDiary.Droid;
using WindowsAzure.Messaging;
using Xunit;

namespace LearningDiary.Tests
{
    /// <summary>
    /// Push notifications: registration, subscription and an incoming message.
    /// </summary>
    public class PushTests
    {
        [Fact]
        public void SignedInDeviceIsSubscribedAndShowsAMessage()
        {
            using (var app = Flows.StartSignedIn())
            {
                string token = RegistrationIntentService.NotificationToken;
                Assert.False(string.IsNullOrEmpty(token));
                string guid = app.OnMain(() => DatabaseManager.GetSettings().UserGUID);
                // The expected tag uses the stored GUID in upper case.
                Assert.True(app.WaitUntil(() => NotificationHub.Registrations.TryGetValue(token, out var tags)
                    && tags.Contains("user_12_" + guid.ToUpperInvariant())));

                app.Push("A new observation of Amy");
                Assert.True(app.WaitUntil(() => app.Notifications.Any(n => n.Title == "ILD Parent" && n.Text == "A new observation of Amy")));
            }
        }
    }
}
