// Stand-in for Xamarin.FFImageLoading.Forms: CachedImage is a plain Forms view holding the image
// source and how it is fitted; nothing draws or caches it here.
using System;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage), null);

        public static readonly BindableProperty AspectProperty =
            BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(CachedImage), Aspect.AspectFit);

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public Aspect Aspect
        {
            get { return (Aspect)GetValue(AspectProperty); }
            set { SetValue(AspectProperty, value); }
        }

        public TimeSpan? CacheDuration { get; set; }

        public bool DownsampleToViewSize { get; set; }
    }
}

namespace FFImageLoading.Forms.Droid
{
    public class CachedImageRenderer
    {
        public static void Init()
        {
        }
    }
}
