/*
 * Implements the shared media service on Android: it imports photos and videos into app storage,
 * makes JPEG thumbnails, writes and reads files, exports to the public Movies folder, and forwards
 * notification and connectivity queries. LoadAndResizeBitmap is the common core. CopyFile,
 * MakeThumbnail and, through a temporary file, WriteThumbnail all decode from disk with it, fit
 * the result inside a square box and apply the EXIF rotation. Videos go through VideoConverter,
 * with progress shown in a loading dialog. Every write goes through WriteFile, which replaces any
 * file already at the path.
 */
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using LearningDiary.Droid;
using LearningDiary.Droid.Interface;
using Android.Graphics;
using Android.Media;
using Android.Provider;
using Android.Net;
using Android.Util;
using Plugin.Connectivity;
using Acr.UserDialogs;
using Path = System.IO.Path;

[assembly: Dependency(typeof(MediaManager))]
namespace LearningDiary.Droid
{ 
    public class MediaManager : IMediaManager
    {
        /// <summary>
        /// Decodes an image file so it fits inside a width-by-height box with its aspect ratio
        /// kept, then turns it upright from the EXIF orientation tag. There are two decodes, a
        /// bounds-only pass that reads the size without pixels and a subsampled one, followed by an
        /// exact scale. The caller owns the returned bitmap and recycles it.
        /// </summary>
        static Bitmap LoadAndResizeBitmap(string fileName, int width, int height)
        {
            // First we get the the dimensions of the file on disk
            BitmapFactory.Options options = new BitmapFactory.Options { InJustDecodeBounds = true };
            BitmapFactory.DecodeFile(fileName, options);

            // Next we calculate the ratio that we need to resize the image by
            // in order to fit the requested dimensions.
            int outHeight = options.OutHeight;
            int outWidth = options.OutWidth;
            decimal inSampleSize = 1;

            if (outHeight > height || outWidth > width)
            {
                // The sample factor is the larger side divided by its limit, using integer
                // division: 3000x2000 into 800x800 gives 3000/800 = 3. Subsampling only gets
                // close; the exact size comes from the scale step below.
                inSampleSize = outWidth > outHeight
                                   ? outWidth / width
                                   : outHeight / height;
            }

            // Now we will load the image and have BitmapFactory resize it for us.
            options.InSampleSize = (int)inSampleSize;
            options.InJustDecodeBounds = false;
            Bitmap resizedBitmap = BitmapFactory.DecodeFile(fileName, options);
   

            Bitmap bitmap;

            // The larger side is scaled to exactly its limit. For 3000x2000 in 800x800 this gives
            // width 800 and height 800*2000/3000 = 533; equal sides take the height branch. Images
            // already inside the box keep their decoded size.
            if (outHeight > height || outWidth > width)
            {
                int newWidth = 0;
                int newHeight = 0;
                if (outHeight > height || outWidth > width)
                {
                    if (outWidth > outHeight)
                    {
                        newWidth = width;
                        newHeight = (int)((decimal)width * ((decimal)outHeight / (decimal)outWidth));
                    }
                    else
                    {
                        newHeight = height;
                        newWidth = (int)((decimal)height * ((decimal)outWidth / (decimal)outHeight));
                    }
                }
                bitmap = Bitmap.CreateScaledBitmap(resizedBitmap, newWidth, newHeight, true);

                // CreateScaledBitmap can hand back its input unchanged, so only a distinct
                // intermediate is recycled and the returned bitmap stays valid.
                if (bitmap != resizedBitmap)
                {
                    resizedBitmap.Recycle();
                    resizedBitmap = null;
                }
            }
            else
            {
                bitmap = resizedBitmap;
            }

            ExifInterface exif = new ExifInterface(fileName);
            string orientation = exif.GetAttribute(ExifInterface.TagOrientation);
            Matrix matrix = new Matrix();
            // Only the rotation tags 3, 6 and 8 are applied; mirrored values are left as is. A
            // missing tag gives null, and the picture is left upright.
            switch (orientation)
            {
                case "3":
                    matrix.PreRotate(180);
                    bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, false);
                    matrix.Dispose();
                    matrix = null;
                    break;
                case "6":
                    matrix.PreRotate(90);
                    bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, false);
                    matrix.Dispose();
                    matrix = null;
                    break;
                case "8":
                    matrix.PreRotate(270);
                    bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, false);
                    matrix.Dispose();
                    matrix = null;
                    break;
                case null:
                case "0":
                    break;
                case "1":
                    break;
                case "2":
                    break;
                case "4":
                    break;
                case "5":
                    break;
                case "7":
                    break;
                // Values not listed above are rotated by 90 degrees, as for 6.
                default:
                    matrix.PreRotate(90);
                    bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, false);
                    matrix.Dispose();
                    matrix = null;
                    break;
            }
            return bitmap;
        }

        /// <summary>
        /// The platform's personal documents folder is the app's storage root; GetMediaDirectory
        /// nests ILDDirectory inside it.
        /// </summary>
        public string GetAppRootDirectory()
        {
            return System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }

        public string GetMediaDirectory()
        {
            return Path.Combine(GetAppRootDirectory(), "ILDDirectory"); 
        }

        public void DeleteFile(string path)
        {
            File.Delete(path);
        }

        /// <summary>
        /// FileMode.Open without an access argument opens for reading and writing and throws if the
        /// file is missing; the caller disposes the stream.
        /// </summary>
        public Stream GetFileStream(string path)
        {
            return new FileStream(path, FileMode.Open); 
        }

        public bool IsExist(string path)
        {
            // True for either a directory or a file, so CreateDir also skips creation when a plain
            // file has that name.
            return Directory.Exists(path) || File.Exists(path); 
        }


        /// <summary>
        /// Returns true even when the directory already existed; a creation error throws rather
        /// than returning false.
        /// </summary>
        public bool CreateDir(string dir)
        {
            if (!IsExist(dir))
                Directory.CreateDirectory(dir);

            return true; 
        }

        /// <summary>
        /// Imports a source by its extension, compared case-insensitively. JPEGs are fitted into
        /// 800x800 and re-encoded at quality 100. MP4 and M4V are copied as is below JellyBeanMr2
        /// and converted by VideoConverter from there on; other extensions write nothing.
        /// </summary>
        public async Task CopyFile(string from, string to)
        {

            string ext = Path.GetExtension(from).ToLower();
            if (ext == ".jpg" || ext == ".jpeg")
            {
                Bitmap tempBitmap = LoadAndResizeBitmap(from, 800, 800);

                using (var ms = new MemoryStream())
                {
                    tempBitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, ms);
                    byte[] array = ms.ToArray();
                    WriteFile(to, array);
                }
                tempBitmap.Recycle();
            }
            else if (ext == ".mp4" || ext == ".m4v")
            {
                if (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.JellyBeanMr2)
                {
                    File.Copy(from, to); 
                }
                else
                {
                    UserDialogs.Instance.ShowLoading("Processing Video");   
                    Java.IO.File target = new Java.IO.File(from); 
                    VideoConverter converter = new VideoConverter();
                    int lastPercent = -1; 
                    await converter.ConvertFileAsync(Forms.Context, target, to, null, (current, total) =>
                    {
                        // Progress is rounded to two places before scaling: 1234 of 5000 gives
                        // 0.2468, rounded to 0.25, so 25 percent. The dialog is redrawn only when
                        // the whole percent changes, and always on the main thread.
                        int percent = (int)(decimal.Round((decimal)current / total, 2) * 100); 
                        if (percent != lastPercent)
                        {
                            lastPercent = percent; 
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                                UserDialogs.Instance.ShowLoading(string.Format("Processing Video: {0}%", percent), MaskType.Black); 
                            });
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Returns JPEG bytes of the source fitted into 250x250, or an empty array for any other
        /// extension.
        /// </summary>
        private byte[] MakeThumbnail(string src)
        {
            string ext = System.IO.Path.GetExtension(src).ToLowerInvariant();
            if (ext == ".jpg" || ext == ".jpeg")
            {
                using (Bitmap bm = LoadAndResizeBitmap(src, 250, 250))
                {
                    using (var ms = new MemoryStream())
                    {
                        bm.Compress(Bitmap.CompressFormat.Jpeg, 100, ms);
                        bm.Recycle();
                        return ms.ToArray();
                    }
                }

            }
            return new byte[] { }; 
        }

        /// <summary>
        /// Returns the whole file at src as it stands, without resizing; a missing file or a read
        /// failure yields an empty array.
        /// </summary>
        public byte[] GetThumbnail(string src)
        {
            try
            {
                if (File.Exists(src))
                    using (FileStream stream = File.OpenRead(src))
                    {
                        using (BinaryReader reader = new BinaryReader(stream))
                        {
                            return reader.ReadBytes((int)stream.Length);
                        }
                    }
            }
            catch (Exception)
            {

            }
            return new byte[] { };
        }

        /// <summary>
        /// Writes a JPEG thumbnail for a photo or video to dst. When the video is missing or no
        /// frame can be taken, thumbnail stays null and nothing is written.
        /// </summary>
        public async Task WriteThumbnail(string src, float width, float height, string dst)
        {
            string ext = Path.GetExtension(src).ToLower();
            byte[] thumbnail = null; 
            if (ext == ".jpg" || ext == ".jpeg")
            {
                thumbnail = MakeThumbnail(src); 
            }
            else if (ext == ".m4v" || ext == ".mp4")
            {
                if (File.Exists(src))
                {
                    Bitmap bm = ThumbnailUtils.CreateVideoThumbnail(src, ThumbnailKind.MiniKind);
                    if (bm != null)
                    {
                        
                        // The frame is saved to dst first because LoadAndResizeBitmap reads only
                        // from files. After the 250x250 resize that temporary file is deleted, and
                        // the final bytes are written to dst below.
                        MemoryStream ms = new MemoryStream(); 
                        bm.Compress(Bitmap.CompressFormat.Jpeg, 100, ms); 
                        thumbnail = ms.ToArray();
                        WriteFile(dst, thumbnail);
                        thumbnail = MakeThumbnail(dst);
                        if (File.Exists(dst))
                            File.Delete(dst);
                    }
                }
            }
            if(thumbnail != null)
                WriteFile(dst, thumbnail); 
        }
 
        public void Write(string path, byte[] array, int offset, int count)
        {
            WriteFile(path, array); 
        }

        /// <summary>
        /// The bytes are written to path first, and VideoConverter then transcodes that same file.
        /// </summary>
        public async Task SaveVideo(string path, byte[] array)
        {
            WriteFile(path, array);
            VideoConverter converter = new VideoConverter();
            await converter.TranscodeToBaseLine(Forms.Context, new Java.IO.File(path), null, null);
        }

        /// <summary>
        /// FileMode.Create truncates an existing file, so each call replaces the whole file with
        /// the array.
        /// </summary>
        public void WriteFile(string path, byte[] array)
        {
            using (FileStream fs = new FileStream(path, FileMode.Create))
            {
                fs.Write(array, 0, array.Length); 
            }
        }

        /// <summary>
        /// Reads src as a content-resolver URI and copies it into the public Movies directory under
        /// the same file name. The media scanner is then asked to index the copy so gallery apps
        /// list it.
        /// </summary>
        public void SaveToAlbum(string src)
        {
            // Any failure is passed on to the caller; the streams opened before it are closed.
            string fullPath; 
            string dst=GetSystemVideoDirectory();
            try
            {
                string fileName = Path.GetFileName(src); 
                fullPath = Path.Combine(dst, fileName);
                using FileStream outStream = File.Create(fullPath);
                using Stream inStream = global::Android.App.Application.Context.ContentResolver.OpenInputStream(global::Android.Net.Uri.Parse(src)); 
                inStream.CopyTo(outStream);
                outStream.Flush();
                outStream.Close();
                inStream.Close();
                global::Android.Media.MediaScannerConnection.ScanFile(global::Android.App.Application.Context, new string[] { fullPath }, null, null);
                return; 
            }
            catch(Exception)
            {
                throw;
            }
        }

        public string GetTokenForNotification()
        {
            return RegistrationIntentService.NotificationToken;
        }

        /// <summary>
        /// Returns false without subscribing while no token is known. Otherwise the tags are
        /// appended to RegistrationIntentService's shared TOPICS collection, and SubscribeTopics is
        /// awaited with the token.
        /// </summary>
        public async Task<bool> SubscribeForNotifications(params string[] tags)
        {
            string token = GetTokenForNotification();   
            if(string.IsNullOrWhiteSpace(token))
            {
                return false;
            }
            foreach(string tag in tags)
            { 
                RegistrationIntentService.TOPICS.Add(tag); 
            }
            await RegistrationIntentService.SubscribeTopics(token);
            return true; 
        }

        private string GetSystemVideoDirectory()
        {
            // Public Movies folder on external storage, shared with other apps; SaveToAlbum writes
            // there.
            string directory = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryMovies).AbsolutePath;
            return directory;
        }
  
        public bool IsConnected()
        {
            return CrossConnectivity.Current.IsConnected;   
        }
    }
}
