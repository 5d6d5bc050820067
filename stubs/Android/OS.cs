// Stand-in for the Android SDK (Mono.Android), Android.OS: bundles, the build version, external
// storage as folders under $HOME, and the main looper: one thread that runs posted work in order
// and is the SynchronizationContext of everything that runs on it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Android.OS
{
    public class Bundle
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public string GetString(string key)
        {
            object value;
            return values.TryGetValue(key, out value) ? value as string : null;
        }

        public void PutString(string key, string value)
        {
            values[key] = value;
        }
    }

    public enum BuildVersionCodes
    {
        JellyBeanMr2 = 18,
        M = 23
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt
            {
                get { return BuildVersionCodes.M; }
            }
        }
    }

    /// <summary>
    /// The device's external storage is the user's home folder; a public directory is a folder
    /// in it, there as on a device.
    /// </summary>
    public static class Environment
    {
        public static readonly string DirectoryMovies = "Movies";

        public static Java.IO.File ExternalStorageDirectory
        {
            get { return new Java.IO.File(Home); }
        }

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            string directory = Path.Combine(Home, type);
            Directory.CreateDirectory(directory);
            return new Java.IO.File(directory);
        }

        static string Home
        {
            get { return System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile); }
        }
    }

    public sealed class Looper
    {
        static readonly List<Exception> crashes = new List<Exception>();
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;

        Looper()
        {
            SynchronizationContext = new LooperSynchronizationContext(this);
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
        }

        public static Looper MainLooper { get; private set; }

        /// <summary>
        /// Exceptions that escaped work on the main looper or a service's worker thread; on a
        /// device each of them would have stopped the app.
        /// </summary>
        public static IReadOnlyList<Exception> Crashes
        {
            get
            {
                lock (crashes)
                {
                    return crashes.ToArray();
                }
            }
        }

        public SynchronizationContext SynchronizationContext { get; }

        public bool IsCurrentThread
        {
            get { return Thread.CurrentThread == thread; }
        }

        /// <summary>
        /// Starts a new main thread and makes it the main looper; a main looper started before is
        /// quit, and work posted to it afterwards is dropped.
        /// </summary>
        public static Looper StartMainLooper()
        {
            MainLooper?.Quit();
            lock (crashes)
            {
                crashes.Clear();
            }
            var looper = new Looper();
            looper.thread.Start();
            MainLooper = looper;
            return looper;
        }

        public void Post(Action action)
        {
            try
            {
                queue.Add(action);
            }
            catch (InvalidOperationException)
            {
            }
        }

        public void Quit()
        {
            queue.CompleteAdding();
        }

        public static void ReportCrash(Exception exception)
        {
            lock (crashes)
            {
                crashes.Add(exception);
            }
            Console.Error.WriteLine("[crash] " + exception);
        }

        void Loop()
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(SynchronizationContext);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    ReportCrash(e);
                }
            }
        }

        sealed class LooperSynchronizationContext : System.Threading.SynchronizationContext
        {
            readonly Looper looper;

            public LooperSynchronizationContext(Looper looper)
            {
                this.looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                looper.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (looper.IsCurrentThread)
                {
                    d(state);
                    return;
                }
                Exception error = null;
                using (var done = new ManualResetEventSlim())
                {
                    looper.Post(() =>
                    {
                        try
                        {
                            d(state);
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
                    done.Wait();
                }
                if (error != null)
                {
                    ExceptionDispatchInfo.Capture(error).Throw();
                }
            }

            public override System.Threading.SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
