using Android.Widget;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using LearningDiary.Droid;
using Android.Media;
using System.IO;
using Android.OS;

[assembly: Dependency(typeof(RecordAudio))]

namespace LearningDiary.Droid
{
    public class RecordAudio : IRecordAudio
    {
        private MediaRecorder recorder;

        public void StartRecorder(int duration)
        {
            try
            {
                // Writes to public external storage, which needs storage and microphone
                // permissions granted beforehand.
                string rootAddress = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "ILDDirectory");
                string audioDirectory = Path.Combine(rootAddress, "ILDAudios");
                if (!Directory.Exists(audioDirectory))
                {
                    Directory.CreateDirectory(audioDirectory);
                }
                // The name uses a .mp3 extension, but the content is AMR-NB in a 3GPP container.
                // Second-resolution timestamps mean two starts within one second overwrite the
                // same file.
                string fullPath = Path.Combine(audioDirectory, "audio" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".mp3");
                // The duration argument is ignored; recording runs until StopRecorder. A recorder
                // left by an earlier start is released first.
                recorder?.Release();
                recorder = new MediaRecorder();
                recorder.SetAudioSource(AudioSource.Mic);
                recorder.SetOutputFormat(OutputFormat.ThreeGpp);
                recorder.SetAudioEncoder(AudioEncoder.AmrNb);
                recorder.SetOutputFile(fullPath);
                recorder.Prepare();
                recorder.Start();
            }
            catch (Exception e)
            {
                // A failed start releases its recorder, so a later stop has nothing to stop, and
                // is passed on to the caller.
                Console.Out.WriteLine(e.StackTrace);
                recorder?.Release();
                recorder = null;
                throw;
            }
        }

        public void StopRecorder()
        {
            if (recorder != null)
            {
                // Stop throws if recording never actually started; a failed start has already
                // released and cleared the recorder.
                recorder.Stop();
                recorder.Reset();
                recorder.Release();
                recorder = null;
            }
        }

        /// <summary>
        /// Recording begins synchronously; the returned task is already complete and does not wait
        /// for the recording to end. A failed start throws.
        /// </summary>
        public Task StartAsync(int duration)
        {
            StartRecorder(duration);
            TaskCompletionSource<object> tks = new TaskCompletionSource<object>();
            tks.SetResult(null);
            return tks.Task;
        }

        public void Stop()
        {
            StopRecorder();
        }
    }

}
