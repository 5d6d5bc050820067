// Stand-in for XLabs.Platform (Android): the device, the services the app registers, and the app
// object that holds the activity. The services are registered but nothing calls them.
using XLabs.Platform.Device;
using XLabs.Platform.Services;

namespace XLabs.Platform.Device
{
    public interface IDisplay
    {
    }

    public interface IDevice
    {
        string Id { get; }

        IDisplay Display { get; }
    }

    public class AndroidDevice : IDevice
    {
        public static IDevice CurrentDevice { get; } = new AndroidDevice();

        /// <summary>
        /// The device's id: the machine's name.
        /// </summary>
        public string Id
        {
            get { return System.Environment.MachineName; }
        }

        public IDisplay Display { get; } = new AndroidDisplay();

        class AndroidDisplay : IDisplay
        {
        }
    }
}

namespace XLabs.Platform.Services
{
    public interface ISecureStorage
    {
    }

    public class KeyVaultStorage : ISecureStorage
    {
        public KeyVaultStorage(char[] password)
        {
        }
    }

    public interface IFontManager
    {
    }
}

namespace XLabs.Platform.Services.Media
{
    public interface IMediaPicker
    {
    }

    public class MediaPicker : IMediaPicker
    {
    }
}

namespace XLabs.Platform.Mvvm
{
    public interface IXFormsApp
    {
        /// <summary>
        /// The folder for the app's own files.
        /// </summary>
        string AppDataDirectory { get; }
    }

    public interface IXFormsApp<T> : IXFormsApp
    {
        T AppContext { get; set; }
    }
}

namespace XLabs.Forms
{
    public class XFormsAppDroid : XLabs.Platform.Mvvm.IXFormsApp<XFormsApplicationDroid>
    {
        public XFormsApplicationDroid AppContext { get; set; }

        public string AppDataDirectory
        {
            get { return System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments); }
        }

        public void Init(XFormsApplicationDroid context, bool initServices)
        {
            AppContext = context;
        }
    }

    public class XFormsApplicationDroid : Xamarin.Forms.Platform.Android.FormsApplicationActivity
    {
    }
}

namespace XLabs.Forms.Services
{
    public class FontManager : IFontManager
    {
        public FontManager(IDisplay display)
        {
        }
    }
}
