// Stand-in for the Java classes of the Android SDK (Mono.Android) that the app uses: the default
// locale (the process culture), files, and URIs.
using System.Globalization;
using System.Linq;

namespace Java.Util
{
    public class Locale
    {
        readonly string tag;

        Locale(string tag)
        {
            this.tag = tag;
        }

        /// <summary>
        /// The device's language is the process culture.
        /// </summary>
        public static Locale Default
        {
            get { return new Locale(CultureInfo.CurrentCulture.Name); }
        }

        public string ToLanguageTag()
        {
            return tag;
        }

        /// <summary>
        /// Written the Java way: "en_GB", with a script last after "_#", as "zh_CN_#Hans".
        /// </summary>
        public override string ToString()
        {
            var parts = tag.Split('-').ToList();
            if (parts.Count < 2 || parts[1].Length != 4)
            {
                return tag.Replace('-', '_');
            }
            string script = parts[1];
            parts.RemoveAt(1);
            return string.Join("_", parts) + (parts.Count == 1 ? "_" : "") + "_#" + script;
        }
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public string AbsolutePath
        {
            get { return System.IO.Path.GetFullPath(Path); }
        }
    }
}

namespace Android.Net
{
    public class Uri
    {
        Uri(string scheme, string path, string text)
        {
            Scheme = scheme;
            Path = path;
            this.text = text;
        }

        readonly string text;

        /// <summary>
        /// Null for a plain path.
        /// </summary>
        public string Scheme { get; }

        public string Path { get; }

        public static Uri Parse(string uriString)
        {
            System.Uri parsed;
            if (!uriString.StartsWith("/") && System.Uri.TryCreate(uriString, System.UriKind.Absolute, out parsed))
            {
                return new Uri(parsed.Scheme, parsed.IsFile ? parsed.LocalPath : parsed.AbsolutePath, uriString);
            }
            return new Uri(null, uriString, uriString);
        }

        public override string ToString()
        {
            return text;
        }
    }
}
