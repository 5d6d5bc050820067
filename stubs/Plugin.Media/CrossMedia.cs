// Stand-in for Xam.Plugin.Media: the camera and gallery are the device's. A photo or video
// "taken" or "picked" is a copy of the file the host handed over; with none, the call returns
// null as when the user cancels.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new MediaImplementation();
    }

    public class MediaImplementation : IMedia
    {
        /// <summary>
        /// The picture the camera and gallery give; starts from LEARNINGDIARY_PICTURE.
        /// </summary>
        public static string PictureFile { get; set; } = Environment.GetEnvironmentVariable("LEARNINGDIARY_PICTURE");

        /// <summary>
        /// The video the camera gives; starts from LEARNINGDIARY_VIDEO.
        /// </summary>
        public static string VideoFile { get; set; } = Environment.GetEnvironmentVariable("LEARNINGDIARY_VIDEO");

        /// <summary>
        /// Whether the device has a camera; LEARNINGDIARY_NO_CAMERA=1 starts it false.
        /// </summary>
        public static bool HasCamera { get; set; } = Environment.GetEnvironmentVariable("LEARNINGDIARY_NO_CAMERA") != "1";

        public bool IsCameraAvailable
        {
            get { return HasCamera; }
        }

        public bool IsTakePhotoSupported
        {
            get { return HasCamera; }
        }

        public bool IsPickPhotoSupported
        {
            get { return true; }
        }

        public bool IsTakeVideoSupported
        {
            get { return HasCamera; }
        }

        public Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            return Task.FromResult(Capture("photo taken", PictureFile, ".jpg", options));
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            return Task.FromResult(Copy("photo picked", PictureFile, ".jpg", null, null, false));
        }

        public Task<MediaFile> TakeVideoAsync(StoreVideoOptions options)
        {
            return Task.FromResult(Capture("video taken", VideoFile, ".mp4", options));
        }

        static MediaFile Capture(string what, string source, string extension, StoreCameraMediaOptions options)
        {
            // With no camera the device refuses, as the plugin does on a device without one.
            if (!HasCamera)
            {
                throw new NotSupportedException("No camera available");
            }
            return Copy(what, source, extension, options.Directory, options.Name, options.SaveToAlbum);
        }

        static MediaFile Copy(string what, string source, string extension, string directory, string name, bool saveToAlbum)
        {
            if (string.IsNullOrEmpty(source))
            {
                return null;
            }
            if (string.IsNullOrEmpty(name))
            {
                name = Guid.NewGuid().ToString("N");
            }
            if (!Path.HasExtension(name))
            {
                name += extension;
            }
            var folder = Path.Combine(Path.GetTempPath(), "LearningDiaryMedia", directory ?? "");
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, name);
            File.Copy(source, path, true);

            string albumPath = null;
            if (saveToAlbum)
            {
                var album = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Pictures", "LearningDiary");
                Directory.CreateDirectory(album);
                albumPath = Path.Combine(album, name);
                File.Copy(source, albumPath, true);
            }
            Console.WriteLine("[media] " + what + ": " + path + (albumPath != null ? " (album " + albumPath + ")" : ""));
            return new MediaFile(path, albumPath);
        }
    }
}
