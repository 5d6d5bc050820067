using System;
using System.Globalization;
using System.Reflection;
using LearningDiary.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LearningDiary
{
    /// <summary>
    /// {controls:Translate Key} gives the AppResources text for Key in CurrentCulture, or the key
    /// itself when there is none.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public static CultureInfo CurrentCulture { get; set; }

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return "";

            return AppResources.ResourceManager.GetString(Text, CurrentCulture) ?? Text;
        }
    }

    /// <summary>
    /// {controls:ImageResource Name} gives the image embedded in this assembly under Name.
    /// </summary>
    [ContentProperty("Source")]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
                return null;

            return ImageSource.FromResource(Source, typeof(ImageResourceExtension).GetTypeInfo().Assembly);
        }
    }
}
