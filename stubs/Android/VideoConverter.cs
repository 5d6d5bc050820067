// Stand-in for the device's video codec binding that the app's MediaManager calls: with no
// codec here, a conversion is a plain copy of the file, and transcoding leaves it as it is.
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Content;

namespace LearningDiary.Droid.Interface
{
    public class VideoConverter
    {
        /// <summary>
        /// Copies source to destination on a worker thread and reports the bytes done of the
        /// total once, at the end.
        /// </summary>
        public Task ConvertFileAsync(Context context, Java.IO.File source, string destination, object options, Action<long, long> progress)
        {
            return Task.Run(() =>
            {
                File.Copy(source.Path, destination, true);
                long total = new FileInfo(destination).Length;
                if (total > 0)
                {
                    progress?.Invoke(total, total);
                }
            });
        }

        public Task TranscodeToBaseLine(Context context, Java.IO.File file, string destination, Action<long, long> progress)
        {
            return Task.CompletedTask;
        }
    }
}
