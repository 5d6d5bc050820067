// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init sets the Forms platform services, the
// device info and the system resources, and registers the renderers, effects and dependencies
// that the loaded assemblies export.
using System;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        [Obsolete("Context is obsolete as of version 2.5. Please use a local context instead.")]
        public static global::Android.Content.Context Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        public static void Init(global::Android.Content.Context activity, Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new AndroidPlatformServices(activity.GetType().Assembly);
            Device.Info = new AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            Platform.Android.Platform.SubscribeDialogs();
            IsInitialized = true;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}
