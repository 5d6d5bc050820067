// Stand-in for the Android SDK (Mono.Android), the view classes the app's renderers touch
// (nothing is drawn), logging to standard output, and Android.Runtime.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views.InputMethods;

namespace Android.Views
{
    public class View
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public Android.Content.Res.Resources Resources
        {
            get { return Context.Resources; }
        }

        public Drawable Background { get; private set; }

        public void SetBackground(Drawable background)
        {
            Background = background;
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context)
        {
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public event EventHandler<EditorActionEventArgs> EditorAction;

        public ImeAction ImeOptions { get; set; }

        public string ImeActionLabel { get; private set; }

        public bool AllCaps { get; private set; }

        public Color TextColor { get; private set; }

        public float TextSize { get; private set; }

        public void SetImeActionLabel(string label, ImeAction actionId)
        {
            // The action id is dropped here; Android keeps it with the label.
            ImeActionLabel = label;
        }

        public void SetAllCaps(bool allCaps)
        {
            AllCaps = allCaps;
        }

        public void SetTextColor(Color color)
        {
            TextColor = color;
        }

        public void SetTextSize(ComplexUnitType unit, float size)
        {
            // The unit is ignored and the size is stored as given; Android converts it to pixels,
            // so its TextSize is in pixels.
            TextSize = size;
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(ImeAction actionId)
            {
                ActionId = actionId;
            }

            public ImeAction ActionId { get; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }
}

namespace Android.Util
{
    public enum ComplexUnitType
    {
        Sp = 2
    }

    public static class Log
    {
        public static void Info(string tag, string format, params object[] args)
        {
            Write("I", tag, format, args);
        }

        public static void Debug(string tag, string format, params object[] args)
        {
            Write("D", tag, format, args);
        }

        static void Write(string level, string tag, string format, object[] args)
        {
            string message = args.Length == 0 ? format : string.Format(format, args);
            Console.WriteLine("[log] " + level + "/" + tag + ": " + message);
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// The app's ids are final when it is built; no library ids need fixing up.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}
