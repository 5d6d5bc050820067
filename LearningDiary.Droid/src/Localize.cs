using LearningDiary.Droid;
using System.Globalization;
using System.Threading;
using Xamarin.Forms;

[assembly: Dependency(typeof(Localize))]

namespace LearningDiary.Droid
{
    public class Localize : ILocalize
    {
        private System.Globalization.CultureInfo _ci = null;

        #region ILocalize implementation

        /// <summary>
        /// Reads the device locale once and caches it; later calls return the same culture even if
        /// the device language changes.
        /// </summary>
        public System.Globalization.CultureInfo GetCurrentCultureInfo()
        {
            if (_ci == null)
            {
                Java.Util.Locale androidLocale = Java.Util.Locale.Default;
                SetCulture(androidLocale);
                System.Console.WriteLine("android:" + androidLocale.ToString());
            }
            return _ci;
        }

        public void SetLocale(string name)
        {
            SetCulture(name);
            // Sets both cultures so formatting and resource lookup follow the chosen language on
            // this thread only.
            Thread.CurrentThread.CurrentCulture = _ci;
            Thread.CurrentThread.CurrentUICulture = _ci;
        }

        #endregion

        private void SetCulture(Java.Util.Locale locale)
        {
            // Java locales print with underscores and a trailing script, as in zh_CN_#Hans; the
            // language tag is the form .NET cultures expect, zh-Hans-CN, with current codes.
            SetCulture(locale.ToLanguageTag());
        }

        private void SetCulture(string name)
        {
            // Throws CultureNotFoundException for a name .NET does not know.
            _ci = new CultureInfo(name);
        }
    }
}
