// Stand-in for the Android SDK (Mono.Android), Android.Media and Android.Provider: the EXIF
// orientation read from the JPEG file itself, and plain stand-ins for what needs the device's
// codecs and media store (video thumbnails, the recorder, the media scanner).
using System;
using System.IO;
using System.Text;
using Android.Content;
using Android.Graphics;
using Android.Provider;

namespace Android.Media
{
    public class ExifInterface
    {
        public const string TagOrientation = "Orientation";

        readonly string orientation;

        public ExifInterface(string filename)
        {
            orientation = ReadOrientation(File.ReadAllBytes(filename));
        }

        /// <summary>
        /// The tag's value as text, or null when the file has no such tag.
        /// </summary>
        public string GetAttribute(string tag)
        {
            return tag == TagOrientation ? orientation : null;
        }

        /// <summary>
        /// Walks the JPEG segments to the Exif one and reads tag 0x0112 of its first IFD.
        /// </summary>
        static string ReadOrientation(byte[] data)
        {
            try
            {
                if (data[0] != 0xFF || data[1] != 0xD8)
                {
                    return null;
                }
                int position = 2;
                while (data[position] == 0xFF)
                {
                    int marker = data[position + 1];
                    int length = (data[position + 2] << 8) | data[position + 3];
                    int start = position + 4;
                    if (marker == 0xDA || marker == 0xD9)
                    {
                        return null;
                    }
                    if (marker == 0xE1 && Encoding.ASCII.GetString(data, start, 4) == "Exif")
                    {
                        return ReadTiffOrientation(data, start + 6);
                    }
                    position += 2 + length;
                }
            }
            catch (IndexOutOfRangeException)
            {
            }
            return null;
        }

        static string ReadTiffOrientation(byte[] data, int tiff)
        {
            bool little = data[tiff] == (byte)'I';
            Func<int, int> u16 = o => little ? data[o] | (data[o + 1] << 8) : (data[o] << 8) | data[o + 1];
            Func<int, int> u32 = o => little ? u16(o) | (u16(o + 2) << 16) : (u16(o) << 16) | u16(o + 2);
            int ifd = tiff + u32(tiff + 4);
            int count = u16(ifd);
            for (int i = 0; i < count; i++)
            {
                int entry = ifd + 2 + i * 12;
                if (u16(entry) == 0x0112)
                {
                    return u16(entry + 8).ToString();
                }
            }
            return null;
        }
    }

    public static class ThumbnailUtils
    {
        /// <summary>
        /// A video frame needs the device's codecs; without them there is no thumbnail, as for a
        /// video the device cannot read.
        /// </summary>
        public static Bitmap CreateVideoThumbnail(string filePath, ThumbnailKind kind)
        {
            return null;
        }
    }

    public enum AudioSource
    {
        Mic = 1
    }

    public enum OutputFormat
    {
        ThreeGpp = 1
    }

    public enum AudioEncoder
    {
        AmrNb = 1
    }

    /// <summary>
    /// Plain stand-in: there is no microphone, so a recording is an empty output file.
    /// </summary>
    public class MediaRecorder
    {
        string outputFile;
        bool prepared;
        bool recording;

        public void SetAudioSource(AudioSource audioSource)
        {
        }

        public void SetOutputFormat(OutputFormat outputFormat)
        {
        }

        public void SetAudioEncoder(AudioEncoder audioEncoder)
        {
        }

        public void SetOutputFile(string path)
        {
            outputFile = path;
        }

        public void Prepare()
        {
            if (outputFile == null)
            {
                throw new InvalidOperationException("No output file set");
            }
            prepared = true;
        }

        public void Start()
        {
            if (!prepared)
            {
                throw new InvalidOperationException("Start called before Prepare");
            }
            File.WriteAllBytes(outputFile, new byte[0]);
            recording = true;
        }

        public void Stop()
        {
            if (!recording)
            {
                throw new InvalidOperationException("Stop called while not recording");
            }
            recording = false;
        }

        public void Reset()
        {
            outputFile = null;
            prepared = false;
            recording = false;
        }

        public void Release()
        {
            Reset();
        }
    }

    public class MediaScannerConnection
    {
        public interface IOnScanCompletedListener
        {
        }

        /// <summary>
        /// There is no gallery to add the files to.
        /// </summary>
        public static void ScanFile(Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback)
        {
        }
    }
}

namespace Android.Provider
{
    public enum ThumbnailKind
    {
        MiniKind = 1
    }
}
