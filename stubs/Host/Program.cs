// Stand-in for the Android device: it plays Android's part and no more. It runs the main looper,
// starts the app's MainLauncher activity, and stays up until standard input closes. The app's
// pages, alerts, toasts and notifications are printed by the stand-ins as they happen.
// Input lines are what happens to the device:
//   offline | online   the network goes down or comes back
//   push TEXT          a push message arrives with data "message" = TEXT
using System;
using Android.App;
using Android.Gms.Gcm;
using Android.OS;
using Plugin.Connectivity;

namespace LearningDiary.Host
{
    public static class Program
    {
        public static void Main()
        {
            var looper = Looper.StartMainLooper();
            ActivityThread.Launch(typeof(LearningDiary.Droid.MainActivity).Assembly);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "offline" || line == "online")
                {
                    bool connected = line == "online";
                    looper.Post(() => ((ConnectivityImplementation)CrossConnectivity.Current).IsConnected = connected);
                }
                else if (line.StartsWith("push "))
                {
                    var data = new Bundle();
                    data.PutString("message", line.Substring(5));
                    GcmListenerService.Deliver("host", data);
                }
            }
        }
    }
}
