/*
 * Launcher activity that shows the Splash layout, then after 200 ms starts MainActivity and
 * finishes itself; NoHistory keeps it off the back stack.
 */
using Android.App;
using Android.OS;
using System.Timers;

namespace LearningDiary.Droid
{
    [Activity(Theme = "@style/Theme.NoTitleBar", NoHistory = true, MainLauncher = true)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Splash);
            Timer timer = new Timer();
            timer.Interval = 200;
            timer.Elapsed += ((sender, e) =>
            {
                // Stopping first makes the handler run once, so MainActivity is started a single
                // time.
                timer.Stop();
                StartActivity(typeof(MainActivity));
                Finish();
            });
            timer.Start();
        }
    }
}
