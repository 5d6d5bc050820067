// Stand-in for the Android SDK (Mono.Android), Android.Content and its neighbours: contexts,
// intents, broadcast receivers, shared preferences, the content resolver for file URIs, and the
// app's resources looked up by id in the app's Resource class.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.OS;
using Android.Graphics.Drawables;

namespace Android.Content
{
    public class Context
    {
        public const string NotificationService = "notification";

        public virtual Android.Content.Res.Resources Resources
        {
            get { return ActivityThread.Resources; }
        }

        public ContentResolver ContentResolver
        {
            get { return new ContentResolver(); }
        }

        public object GetSystemService(string name)
        {
            // Any name other than the notification service gives null in this stub, whereas
            // Android also returns its other system services for their names.
            return name == NotificationService ? new NotificationManager() : null;
        }

        public void StartActivity(Intent intent)
        {
            ActivityThread.StartActivity(intent);
        }

        public void StartActivity(Type type)
        {
            StartActivity(new Intent(this, type));
        }

        public void StartService(Intent service)
        {
            ActivityThread.StartService(service);
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x4000000
    }

    public class Intent
    {
        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; set; }

        /// <summary>
        /// The activity or service class the intent starts.
        /// </summary>
        public Type Component { get; }

        public ActivityFlags Flags { get; private set; }

        public Bundle Extras { get; } = new Bundle();

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public string GetStringExtra(string name)
        {
            return Extras.GetString(name);
        }
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public interface ISharedPreferences
    {
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);

        void Apply();
    }

    /// <summary>
    /// Opens file URIs and plain paths; the app's own content providers are the only others a
    /// device has, and this app declares none.
    /// </summary>
    public class ContentResolver
    {
        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            if (uri.Scheme == null || uri.Scheme == "file")
            {
                return File.OpenRead(uri.Path);
            }
            throw new FileNotFoundException("No content provider: " + uri);
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }
}

namespace Android.Content.Res
{
    /// <summary>
    /// The app's resources: an id is a constant of the app's Resource.Drawable class, and its
    /// file is Resources/drawable/NAME.png beside the app.
    /// </summary>
    public class Resources
    {
        readonly Assembly app;

        public Resources(Assembly app)
        {
            this.app = app;
        }

        public Drawable GetDrawable(int id)
        {
            return new Drawable(GetDrawablePath(id));
        }

        internal string GetDrawablePath(int id)
        {
            var drawables = app.GetTypes().FirstOrDefault(t => t.Name == "Drawable" && t.DeclaringType?.Name == "Resource");
            var field = drawables?.GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => f.IsLiteral && (int)f.GetRawConstantValue() == id);
            if (field == null)
            {
                throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            }
            return Path.Combine(AppContext.BaseDirectory, "Resources", "drawable", field.Name + ".png");
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }
}

namespace Android.Preferences
{
    using Android.Content;

    public static class PreferenceManager
    {
        /// <summary>
        /// One in-memory set serves every context and is lost when the process ends; Android keeps
        /// default shared preferences in a file that survives restarts.
        /// </summary>
        static readonly SharedPreferences preferences = new SharedPreferences();

        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            return preferences;
        }

        class SharedPreferences : ISharedPreferences
        {
            readonly Dictionary<string, object> values = new Dictionary<string, object>();

            public ISharedPreferencesEditor Edit()
            {
                return new Editor(this);
            }

            class Editor : ISharedPreferencesEditor
            {
                readonly SharedPreferences owner;
                readonly Dictionary<string, object> changes = new Dictionary<string, object>();

                public Editor(SharedPreferences owner)
                {
                    this.owner = owner;
                }

                public ISharedPreferencesEditor PutBoolean(string key, bool value)
                {
                    changes[key] = value;
                    return this;
                }

                public void Apply()
                {
                    lock (owner.values)
                    {
                        foreach (var change in changes)
                        {
                            owner.values[change.Key] = change.Value;
                        }
                    }
                }
            }
        }
    }
}
