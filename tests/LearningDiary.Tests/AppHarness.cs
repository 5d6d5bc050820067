using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Gms.Gcm;
using Android.OS;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

// DependencyService, Forms and the app are process-wide: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LearningDiary.Tests
{
    /// <summary>
    /// Starts the app in this process the way the host does: a fresh HOME, a new main looper,
    /// then the MainLaunch activity (SplashActivity, MainActivity, Forms, App). Each Start is a
    /// fresh app on a fresh device folder; what the stand-ins recorded before it is left out.
    /// </summary>
    public sealed class AppHarness : IDisposable
    {
        readonly int dialogsBefore = Platform.Dialogs.Count;
        readonly int userDialogsBefore = Acr.UserDialogs.UserDialogs.Shown.Count;
        readonly int notificationsBefore = NotificationManager.Shown.Count;
        readonly Looper looper;
        bool ownsHome = true;

        AppHarness(string home, Looper looper)
        {
            Home = home;
            this.looper = looper;
        }

        public string Home { get; }

        /// <summary>
        /// The app's files folder (its "documents"): HOME/Documents.
        /// </summary>
        public string Documents
        {
            get { return Path.Combine(Home, "Documents"); }
        }

        public Page CurrentPage
        {
            get { return Platform.CurrentPage; }
        }

        /// <summary>
        /// Page alerts, action sheets and prompts shown since the start.
        /// </summary>
        public IReadOnlyList<PageDialog> Dialogs
        {
            get { return Platform.Dialogs.Skip(dialogsBefore).ToList(); }
        }

        /// <summary>
        /// Acr.UserDialogs entries since the start: "alert: T: M", "toast: M", "loading: M".
        /// </summary>
        public IReadOnlyList<string> UserDialogs
        {
            get { return Acr.UserDialogs.UserDialogs.Shown.Skip(userDialogsBefore).ToList(); }
        }

        public IReadOnlyList<Notification> Notifications
        {
            get { return NotificationManager.Shown.Skip(notificationsBefore).ToList(); }
        }

        /// <summary>
        /// Starts the app and waits until it shows its first page. With connected false the
        /// device is offline from the start.
        /// </summary>
        public static AppHarness Start(bool connected = true, int timeoutMs = 30000, string home = null)
        {
            ApiServerProcess.EnsureStarted();
            if (home == null)
            {
                home = Path.Combine(Path.GetTempPath(), "learningdiary-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(home);
            }
            System.Environment.SetEnvironmentVariable("HOME", home);
            System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", null);
            System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            Platform.Answers.Clear();

            Page previous = Platform.CurrentPage;
            var harness = new AppHarness(home, Looper.StartMainLooper());
            harness.SetConnected(connected);
            ActivityThread.Launch(typeof(LearningDiary.Droid.MainActivity).Assembly);
            if (!harness.WaitUntil(() => Platform.CurrentPage != null && Platform.CurrentPage != previous, timeoutMs))
            {
                throw new TimeoutException("The app showed no page. " + string.Join("\n", Looper.Crashes));
            }
            return harness;
        }

        /// <summary>
        /// Ends this app, as when its process ends, and starts it again on the same device.
        /// </summary>
        public AppHarness Restart(bool connected = true)
        {
            looper.Quit();
            ownsHome = false;
            return Start(connected, home: Home);
        }

        public T OnMain<T>(Func<T> func)
        {
            if (looper.IsCurrentThread)
            {
                return func();
            }
            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                looper.Post(() =>
                {
                    try
                    {
                        result = func();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                if (!done.Wait(TimeSpan.FromSeconds(30)))
                {
                    throw new TimeoutException("The main thread is busy");
                }
            }
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
            return result;
        }

        public void OnMain(Action action)
        {
            OnMain(() =>
            {
                action();
                return 0;
            });
        }

        /// <summary>
        /// Runs the action on the main thread; its awaits come back there, as the app's do.
        /// </summary>
        public Task RunOnMain(Func<Task> action)
        {
            return OnMain(action);
        }

        /// <summary>
        /// The element named x:Name on the current page.
        /// </summary>
        public T Named<T>(string name) where T : Element
        {
            return OnMain(() => CurrentPage.FindByName<T>(name));
        }

        /// <summary>
        /// The user's next answers to page dialogs: an alert's accept text, an action sheet's
        /// button, a prompt's text. With none left the user cancels.
        /// </summary>
        public void Answer(params string[] answers)
        {
            foreach (var answer in answers)
            {
                Platform.Answers.Enqueue(answer);
            }
        }

        public void SetConnected(bool connected)
        {
            OnMain(() => ((ConnectivityImplementation)CrossConnectivity.Current).IsConnected = connected);
        }

        /// <summary>
        /// A push message with data "message" = text arrives, as the host's "push" line.
        /// </summary>
        public void Push(string text)
        {
            var data = new Bundle();
            data.PutString("message", text);
            Task.Run(() => GcmListenerService.Deliver("test", data)).Wait();
        }

        /// <summary>
        /// Waits until the condition, checked on the main thread, holds.
        /// </summary>
        public bool WaitUntil(Func<bool> condition, int timeoutMs = 10000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!OnMain(condition))
            {
                if (DateTime.UtcNow > deadline)
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }

        public void Dispose()
        {
            looper.Quit();
            if (!ownsHome)
            {
                return;
            }
            try
            {
                Directory.Delete(Home, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
