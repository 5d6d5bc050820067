// Stand-in for the Android SDK (Mono.Android), Android.Graphics: bitmaps decoded, scaled,
// rotated and JPEG-encoded for real by SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public sealed class Bitmap : IDisposable
    {
        SKBitmap pixels;

        internal Bitmap(SKBitmap pixels)
        {
            this.pixels = pixels;
        }

        public enum CompressFormat
        {
            Jpeg,
            Png,
            Webp
        }

        public int Width
        {
            get { return pixels.Width; }
        }

        public int Height
        {
            get { return pixels.Height; }
        }

        internal SKBitmap Pixels
        {
            get
            {
                if (pixels == null)
                {
                    // Android reports use of a recycled bitmap as a
                    // Java.Lang.IllegalStateException, not an InvalidOperationException.
                    throw new InvalidOperationException("Can't use a recycled bitmap");
                }
                return pixels;
            }
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            if (src.Width == dstWidth && src.Height == dstHeight)
            {
                return src;
            }
            var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None) : SKSamplingOptions.Default;
            return new Bitmap(src.Pixels.Resize(new SKImageInfo(dstWidth, dstHeight), sampling));
        }

        /// <summary>
        /// The part of source at (x, y, width, height) transformed by m; the result is just big
        /// enough for the transformed part.
        /// </summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            SKMatrix matrix = m?.Value ?? SKMatrix.Identity;
            SKRect bounds = matrix.MapRect(new SKRect(0, 0, width, height));
            var result = new SKBitmap((int)Math.Round(bounds.Width), (int)Math.Round(bounds.Height), source.Pixels.ColorType, source.Pixels.AlphaType);
            using (var canvas = new SKCanvas(result))
            using (var image = SKImage.FromBitmap(source.Pixels))
            {
                canvas.Translate(-bounds.Left, -bounds.Top);
                canvas.Concat(in matrix);
                var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None) : SKSamplingOptions.Default;
                // Android throws when x + width or y + height runs past the source bitmap; this
                // stub makes no such check and draws whatever part of the region overlaps the
                // source.
                canvas.DrawImage(image, new SKRect(x, y, x + width, y + height), new SKRect(0, 0, width, height), sampling, null);
            }
            return new Bitmap(result);
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            var encoded = format == CompressFormat.Jpeg ? SKEncodedImageFormat.Jpeg : format == CompressFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Webp;
            return Pixels.Encode(stream, encoded, quality);
        }

        public void Recycle()
        {
            pixels?.Dispose();
            pixels = null;
        }

        public void Dispose()
        {
            Recycle();
        }
    }

    public static class BitmapFactory
    {
        public class Options
        {
            public bool InJustDecodeBounds { get; set; }

            public int InSampleSize { get; set; }

            public int OutWidth { get; set; }

            public int OutHeight { get; set; }
        }

        public static Bitmap DecodeFile(string pathName)
        {
            return DecodeFile(pathName, null);
        }

        /// <summary>
        /// Null when the file is missing or not an image, or when only the bounds are asked for.
        /// A sample size above 1 is taken down to a power of two, and the picture is decoded at
        /// that fraction of its size.
        /// </summary>
        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            using (var codec = SKCodec.Create(pathName))
            {
                if (codec == null)
                {
                    return null;
                }
                if (opts != null)
                {
                    opts.OutWidth = codec.Info.Width;
                    opts.OutHeight = codec.Info.Height;
                    if (opts.InJustDecodeBounds)
                    {
                        return null;
                    }
                }
                SKBitmap pixels = SKBitmap.Decode(codec);
                int sample = 1;
                while (opts != null && sample * 2 <= opts.InSampleSize)
                {
                    sample *= 2;
                }
                if (sample > 1)
                {
                    var info = new SKImageInfo(Math.Max(1, pixels.Width / sample), Math.Max(1, pixels.Height / sample));
                    var smaller = pixels.Resize(info, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None));
                    pixels.Dispose();
                    pixels = smaller;
                }
                if (opts != null)
                {
                    opts.OutWidth = pixels.Width;
                    opts.OutHeight = pixels.Height;
                }
                return new Bitmap(pixels);
            }
        }

        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id)
        {
            return DecodeFile(res.GetDrawablePath(id));
        }
    }

    public class Matrix : IDisposable
    {
        internal SKMatrix Value { get; private set; } = SKMatrix.Identity;

        public void PreRotate(float degrees)
        {
            Value = Value.PreConcat(SKMatrix.CreateRotationDegrees(degrees));
        }

        public void Dispose()
        {
        }
    }

    public struct Color
    {
        public Color(int argb)
        {
            Argb = argb;
        }

        public static Color Black
        {
            get { return new Color(unchecked((int)0xFF000000)); }
        }

        public int Argb { get; }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable
    {
        public Drawable(string path)
        {
            Path = path;
        }

        /// <summary>
        /// The drawable's picture file.
        /// </summary>
        public string Path { get; }
    }
}
