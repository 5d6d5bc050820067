/*
 * Starts the Android side of the Xamarin.Forms app. OnCreate sets up or reuses the XLabs service
 * resolver, initialises the dialog, image-caching and Forms libraries, and loads the shared App.
 * If Google Play Services is usable, it then starts RegistrationIntentService to register for push
 * notifications. Because Resolver is static, SetIoc runs once per process, and a recreated
 * activity only points the registered app object at itself. Permission results are passed on to
 * the permissions plugin, and the small BroadcastReceiver subclass exposes OnReceive as an event
 * that carries the received intent.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using XLabs.Ioc;
using XLabs.Forms;
using Xamarin.Forms;
using XLabs.Platform.Services.Media;
using Android.Util;
using XLabs.Platform.Device;
using XLabs.Forms.Services;
using System.IO;
using XLabs.Platform.Services;
using Plugin.Permissions;
using Android.Support.V4.Content;
using Android.Support.V4.App;
using Android.Gms.Common;

namespace LearningDiary.Droid
{
    /// <summary>
    /// Rotation and screen-size changes are handled by the running activity instead of recreating
    /// it, so OnCreate and the push registration do not rerun on every rotation; MainLauncher is
    /// false, so this activity is reached by intent, as from a tapped notification.
    /// </summary>
    [Activity(Theme = "@style/MyCustomTheme", Label = "LearningDiary.Droid", Icon = "@drawable/icon", MainLauncher = false,
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class MainActivity : XFormsApplicationDroid
    {
        /// <summary>
        /// Request code given to the Play Services error dialog, identifying its result when it
        /// returns to this activity.
        /// </summary>
        const int PLAY_SERVICES_RESOLUTION_REQUEST = 9000;
        const string TAG = "MainActivity";
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Forwarding lets permission requests made through Plugin.Permissions finish when the
            // user answers the system prompt.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            if (!Resolver.IsSet)
                SetIoc();
            else
            {
                var app = Resolver.Resolve<XLabs.Platform.Mvvm.IXFormsApp>() as XLabs.Platform.Mvvm.IXFormsApp<XFormsApplicationDroid>;
                if (app != null)
                    app.AppContext = this;
            }
            // These libraries are initialised before LoadApplication because the shared App may
            // use them as soon as it is constructed.
            Acr.UserDialogs.UserDialogs.Init(this);
            FFImageLoading.Forms.Droid.CachedImageRenderer.Init();
            global::Xamarin.Forms.Forms.Init(this, bundle);

            LoadApplication(new App());

            if (IsPlayServicesAvailable())
            {
                var intent = new Intent(this, typeof(RegistrationIntentService));
                StartService(intent);
            }
            // Runs after the Play Services check, which may already have called Finish on
            // unsupported devices.
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(this, bundle);
        }

        void SetIoc()
        {
            var container = new SimpleContainer();

            var app = new XFormsAppDroid();
            // The app object is initialised with this activity before registration, so the
            // container hands out an app that already has its context.
            app.Init(this, true);
            var documentsPath = app.AppDataDirectory;
            var path = System.IO.Path.Combine(documentsPath, "xforms.db");

            container
                .Register<IDevice>(t => AndroidDevice.CurrentDevice)
                .Register<IDisplay>(t => t.Resolve<IDevice>().Display)
                .Register<IFontManager>(t => new FontManager(t.Resolve<IDisplay>()))
                .Register<IDependencyContainer>(container) //Important
                .Register<XLabs.Platform.Mvvm.IXFormsApp>(app)
                .Register<IMediaPicker, MediaPicker>()
                .Register<ISecureStorage>(t => new KeyVaultStorage(t.Resolve<IDevice>().Id.ToCharArray()));


            // Called only after every registration is in place; from here on Resolver.IsSet is
            // true, which sends later OnCreate calls to the else branch.
            Resolver.SetResolver(container.GetResolver());
        }

        bool IsPlayServicesAvailable()
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            // Returns false in both failure cases: a user-resolvable error shows the Play Services
            // dialog and keeps the activity open, while any other error logs and closes the
            // activity.
            if (resultCode != ConnectionResult.Success)
            {
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                    GooglePlayServicesUtil.GetErrorDialog(resultCode, this, PLAY_SERVICES_RESOLUTION_REQUEST).Show();
                else
                {
                    Log.Info(TAG, "This device is not supported.");
                    Finish();
                }
                return false;
            }
            else
            {
                return true;
            }
        }
    }

    /// <summary>
    /// Shares its name with the Android base class, so within this namespace the unqualified name
    /// refers to this subclass.
    /// </summary>
    internal class BroadcastReceiver : Android.Content.BroadcastReceiver
    {
        public EventHandler<BroadcastEventArgs> Receive { get; set; }
        public override void OnReceive(Android.Content.Context context, Intent intent)
        {
            // With no subscribers nothing runs; otherwise each handler gets the context as sender
            // and the intent wrapped in BroadcastEventArgs.
            Receive?.Invoke(context, new BroadcastEventArgs(intent));
        }
    }

    internal class BroadcastEventArgs : System.EventArgs
    {
        public Intent Intent { get; private set; }
        public BroadcastEventArgs(Intent intent)
        {
            Intent = intent;
        }
    }
}
