// Stand-in for Xamarin.Forms.Platform.Android: the Forms platform services of an Android phone,
// with the main looper as the main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    sealed class AndroidPlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();
        readonly Assembly app;

        public AndroidPlatformServices(Assembly app)
        {
            this.app = app;
        }

        public bool IsInvokeRequired
        {
            get { return !Looper.MainLooper.IsCurrentThread; }
        }

        public string RuntimePlatform
        {
            get { return Device.Android; }
        }

        public OSAppTheme RequestedTheme
        {
            // This stub always returns Light, unlike Xamarin.Forms on Android, which reads night
            // mode from the current configuration.
            get { return OSAppTheme.Light; }
        }

        public void BeginInvokeOnMainThread(Action action)
        {
            Looper.MainLooper.Post(action);
        }

        public Ticker CreateTicker()
        {
            return new LooperTicker();
        }

        /// <summary>
        /// The loaded assemblies and the ones the app references, so that what they export is
        /// registered.
        /// </summary>
        public Assembly[] GetAssemblies()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies().ToList();
            // Xamarin.Forms on Android returns only the loaded assemblies. This stub also loads
            // each assembly the app references, and Assembly.Load throws if one cannot be found.
            foreach (var name in app.GetReferencedAssemblies())
            {
                var referenced = Assembly.Load(name);
                if (!assemblies.Contains(referenced))
                {
                    assemblies.Add(referenced);
                }
            }
            return assemblies.ToArray();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Header:
                    return 96;
                case NamedSize.Subtitle:
                    return 16;
                case NamedSize.Title:
                    return 24;
                default:
                    return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            return http.GetStreamAsync(uri, cancellationToken);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            throw new NotSupportedException("Only image renderers use the store, and nothing is drawn.");
        }

        public void OpenUriAction(Uri uri)
        {
            // This stub only prints the link, while Xamarin.Forms on Android opens it with a view
            // intent.
            Console.WriteLine("[openuri] " + uri);
        }

        public void QuitApplication()
        {
            global::Android.Util.Log.Info("Forms", "Platform doesn't implement QuitApp");
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Looper.MainLooper.Post(() =>
            {
                if (callback())
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                }
                else
                {
                    timer.Dispose();
                }
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Nothing is drawn, so a native view takes no room.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(0, 0));
        }
    }

    /// <summary>
    /// Animation frames every 16 ms on the main looper while an animation runs.
    /// </summary>
    sealed class LooperTicker : Ticker
    {
        Timer timer;

        protected override void EnableTimer()
        {
            timer = new Timer(_ => Looper.MainLooper.Post(() => SendSignals(-1)), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    /// <summary>
    /// A 1080 x 1920 phone screen at 3 pixels per unit, held upright.
    /// </summary>
    sealed class AndroidDeviceInfo : DeviceInfo
    {
        public AndroidDeviceInfo()
        {
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize
        {
            get { return new Size(1080, 1920); }
        }

        public override Size ScaledScreenSize
        {
            get { return new Size(360, 640); }
        }

        public override double ScalingFactor
        {
            get { return 3; }
        }
    }

    sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            // This stub returns an empty dictionary, so the Device.Styles keys find no system
            // style, unlike Xamarin.Forms on Android, which fills them.
            return new ResourceDictionary();
        }
    }
}
