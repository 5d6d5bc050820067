// Stand-in for Xam.Plugin.Media: the media service interface, its options and the media file.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full,
        Custom,
        MaxWidthHeight
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }

        public string Name { get; set; }

        public bool SaveToAlbum { get; set; }

        public int CompressionQuality { get; set; }

        public PhotoSize PhotoSize { get; set; }

        public int? MaxWidthHeight { get; set; }
    }

    public class StoreVideoOptions : StoreCameraMediaOptions
    {
    }

    public class PickMediaOptions
    {
        public int CompressionQuality { get; set; }

        public int? MaxWidthHeight { get; set; }

        public int CustomPhotoSize { get; set; }
    }

    public interface IMedia
    {
        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        bool IsPickPhotoSupported { get; }

        bool IsTakeVideoSupported { get; }

        Task<bool> Initialize();

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);

        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);

        Task<MediaFile> TakeVideoAsync(StoreVideoOptions options);
    }

    /// <summary>
    /// A photo or video on disk. The image is stored upright, so the rotated stream is the file.
    /// </summary>
    public class MediaFile : IDisposable
    {
        internal MediaFile(string path, string albumPath)
        {
            Path = path;
            AlbumPath = albumPath;
        }

        public string Path { get; }

        public string AlbumPath { get; }

        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }

        public Stream GetStreamWithImageRotatedForExternalStorage()
        {
            return GetStream();
        }

        /// <summary>
        /// Dispose does nothing here, so GetStream still works afterwards, unlike the plugin's
        /// MediaFile, which throws ObjectDisposedException once disposed.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
