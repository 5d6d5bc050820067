// Stand-in for Acr.UserDialogs: every alert, loading message and toast is written to standard
// output and kept in a list that a test can read. Nothing is drawn and alerts never block.
using System;
using System.Collections.Generic;

namespace Acr.UserDialogs
{
    public enum MaskType
    {
        Black
    }

    public interface IProgressDialog : IDisposable
    {
        void Show();

        void Hide();
    }

    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);

        void ShowLoading(string title = null, MaskType maskType = MaskType.Black);

        void HideLoading();

        IProgressDialog Loading(string title = null);

        void Toast(string message);
    }

    public class UserDialogs : IUserDialogs
    {
        static readonly object gate = new object();
        static readonly List<string> shown = new List<string>();
        static volatile bool isLoading;

        public static IUserDialogs Instance { get; } = new UserDialogs();

        /// <summary>
        /// What has been shown so far, oldest first: "alert: {title}: {message}",
        /// "toast: {message}" or "loading: {message}".
        /// </summary>
        public static IReadOnlyList<string> Shown
        {
            get
            {
                lock (gate)
                {
                    return shown.ToArray();
                }
            }
        }

        /// <summary>
        /// True while a loading message is showing.
        /// </summary>
        public static bool IsLoading
        {
            get { return isLoading; }
        }

        /// <summary>
        /// Does nothing in this stub. The library's Init keeps the Android activity it needs to
        /// show dialogs.
        /// </summary>
        public static void Init(Android.App.Activity activity)
        {
        }

        /// <summary>
        /// Only records the alert and returns at once, with a handle whose Dispose does nothing.
        /// The library shows a dialog, which disposing the handle dismisses.
        /// </summary>
        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            Record("[alert] " + title + ": " + message, "alert: " + title + ": " + message);
            return new ClosedAlert();
        }

        public void ShowLoading(string title = null, MaskType maskType = MaskType.Black)
        {
            new ProgressDialog(title).Show();
        }

        public void HideLoading()
        {
            isLoading = false;
        }

        public IProgressDialog Loading(string title = null)
        {
            var dialog = new ProgressDialog(title);
            dialog.Show();
            return dialog;
        }

        public void Toast(string message)
        {
            Record("[toast] " + message, "toast: " + message);
        }

        static void Record(string line, string entry)
        {
            lock (gate)
            {
                shown.Add(entry);
                Console.WriteLine(line);
            }
        }

        class ClosedAlert : IDisposable
        {
            public void Dispose()
            {
            }
        }

        class ProgressDialog : IProgressDialog
        {
            readonly string title;

            public ProgressDialog(string title)
            {
                this.title = title;
            }

            public void Show()
            {
                isLoading = true;
                Record("[loading] " + title, "loading: " + title);
            }

            public void Hide()
            {
                isLoading = false;
            }

            public void Dispose()
            {
                Hide();
            }
        }
    }

    public class ToastConfig
    {
        public static ToastConfig Instance { get; } = new ToastConfig();

        public System.Drawing.Color MessageTextColor { get; private set; }

        public ToastConfig SetMessageTextColor(System.Drawing.Color color)
        {
            MessageTextColor = color;
            return this;
        }
    }
}
