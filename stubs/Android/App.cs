// Stand-in for the Android SDK (Mono.Android), Android.App: activities, services, notifications
// (written to standard output and kept in a list), the manifest attributes, and ActivityThread,
// the system side that starts the app's activities and services on the main looper.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.Graphics;
using Android.OS;

namespace Android.App
{
    public class Application : Context
    {
        /// <summary>
        /// The app's own context, there from the launch on.
        /// </summary>
        public static Context Context { get; internal set; }
    }

    public class Activity : Context
    {
        public ActionBar ActionBar { get; } = new ActionBar();

        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }

        public void SetContentView(int layoutResID)
        {
        }

        public void Finish()
        {
            IsFinishing = true;
        }

        internal void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }
    }

    public class ActionBar
    {
        public bool IsShowing { get; private set; } = true;

        public void Hide()
        {
            IsShowing = false;
        }
    }

    public class Dialog
    {
        readonly string title;

        public Dialog(string title)
        {
            this.title = title;
        }

        public void Show()
        {
            Console.WriteLine("[dialog] " + title);
        }
    }

    public class Service : Context
    {
        public virtual void OnCreate()
        {
        }

        internal virtual void Start(Intent intent)
        {
        }
    }

    /// <summary>
    /// Handles each intent it is started with on a worker thread of its own.
    /// </summary>
    public abstract class IntentService : Service
    {
        readonly string name;

        protected IntentService(string name)
        {
            this.name = name;
        }

        protected abstract void OnHandleIntent(Intent intent);

        internal override void Start(Intent intent)
        {
            var worker = new Thread(() =>
            {
                try
                {
                    OnHandleIntent(intent);
                }
                catch (Exception e)
                {
                    Looper.ReportCrash(e);
                }
            });
            worker.Name = name;
            worker.IsBackground = true;
            worker.Start();
        }
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2
    }

    public class Notification
    {
        public string Title { get; internal set; }

        public string Text { get; internal set; }

        public int SmallIcon { get; internal set; }

        public Bitmap LargeIcon { get; internal set; }

        public bool AutoCancel { get; internal set; }

        public int Defaults { get; internal set; }

        public PendingIntent ContentIntent { get; internal set; }
    }

    public class NotificationManager
    {
        static readonly List<Notification> shown = new List<Notification>();

        /// <summary>
        /// Every notification posted since the process started, oldest first.
        /// </summary>
        public static IReadOnlyList<Notification> Shown
        {
            get
            {
                lock (shown)
                {
                    return shown.ToArray();
                }
            }
        }

        public void Notify(int id, Notification notification)
        {
            lock (shown)
            {
                shown.Add(notification);
            }
            Console.WriteLine("[notification] " + notification.Title + ": " + notification.Text);
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        UpdateCurrent = 0x08000000
    }

    public class PendingIntent
    {
        PendingIntent(Intent intent)
        {
            Intent = intent;
        }

        public Intent Intent { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(intent);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }

        public string Label { get; set; }

        public string Icon { get; set; }

        public bool MainLauncher { get; set; }

        public bool NoHistory { get; set; }

        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }

        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    /// <summary>
    /// The system side of the app's process: it launches the activity marked MainLauncher and
    /// creates the activities and services that intents name, all on the main looper.
    /// </summary>
    public static class ActivityThread
    {
        public static Assembly App { get; private set; }

        internal static Android.Content.Res.Resources Resources { get; private set; }

        /// <summary>
        /// Starts the app in the given assembly as a launcher tap does; the main looper must run.
        /// </summary>
        public static void Launch(Assembly app)
        {
            // The app's files folder, there from the install on, as on a device.
            Directory.CreateDirectory(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments, System.Environment.SpecialFolderOption.DoNotVerify));
            App = app;
            Resources = new Android.Content.Res.Resources(app);
            Application.Context = new Application();
            var launcher = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            StartActivity(new Intent(Application.Context, launcher));
        }

        /// <summary>
        /// Creates a service of the app with the app's context, as the system does before it
        /// hands the service its work.
        /// </summary>
        public static Service CreateService(Type type)
        {
            var service = (Service)Activator.CreateInstance(type);
            service.OnCreate();
            return service;
        }

        internal static void StartActivity(Intent intent)
        {
            Looper.MainLooper.Post(() =>
            {
                var activity = (Activity)Activator.CreateInstance(intent.Component);
                activity.PerformCreate(null);
            });
        }

        internal static void StartService(Intent intent)
        {
            Looper.MainLooper.Post(() => CreateService(intent.Component).Start(intent));
        }
    }
}
