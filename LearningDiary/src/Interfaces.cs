/*
 * Declares the services the shared code asks of each platform: a SQLite connection, reading the
 * current culture and setting a locale, media files and thumbnails, the notification token and tag
 * subscription, a connectivity check, and timed audio recording. The shared code depends only on
 * these contracts.
 */
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using SQLite;

namespace LearningDiary
{
    public interface ISQLite
    {
        SQLiteConnection GetConnection();
    }

    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        void SetLocale(string name);
    }

    public interface IMediaManager
    {
        string GetMediaDirectory();
        bool IsExist(string path);
        bool CreateDir(string dir);
        void DeleteFile(string path);
        Stream GetFileStream(string path);
        void Write(string path, byte[] array, int offset, int count);
        Task CopyFile(string from, string to);
        byte[] GetThumbnail(string src);
        /// <summary>
        /// Unlike GetThumbnail, which returns the image bytes, this writes a thumbnail sized by
        /// width and height to the file dst.
        /// </summary>
        Task WriteThumbnail(string src, float width, float height, string dst);
        string GetTokenForNotification();
        Task<bool> SubscribeForNotifications(params string[] tags);
        bool IsConnected();
    }

    public interface IRecordAudio
    {
        Task StartAsync(int duration);
        void Stop();
    }
}
