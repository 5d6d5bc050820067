using System.IO;
using SkiaSharp;

namespace LearningDiary.Tests
{
    /// <summary>
    /// A small real JPEG for the camera and gallery stand-ins to hand back.
    /// </summary>
    public static class TestPictures
    {
        public static string Jpeg(string folder, string name)
        {
            var path = Path.Combine(folder, name);
            using (var bitmap = new SKBitmap(64, 48))
            {
                bitmap.Erase(SKColors.CornflowerBlue);
                using (var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, 90))
                using (var file = File.Create(path))
                {
                    data.SaveTo(file);
                }
            }
            return path;
        }
    }
}
