// Stand-in for Xamarin.Forms.Platform.Android: the app's screen. It keeps the modal stack, tells
// pages when they appear and disappear, prints "[page] TypeName" whenever the visible page
// changes, and answers page alerts, action sheets and prompts from a queue that the host or a
// test fills (by default the cancel button).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class PageDialog
    {
        internal PageDialog(string kind, string title, string message, string[] buttons, string answer)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Buttons = buttons;
            Answer = answer;
        }

        /// <summary>
        /// "alert", "actionsheet" or "prompt".
        /// </summary>
        public string Kind { get; }

        public string Title { get; }

        public string Message { get; }

        public string[] Buttons { get; }

        /// <summary>
        /// The button tapped (for a prompt, the text entered); null for none.
        /// </summary>
        public string Answer { get; }
    }

    public class Platform : INavigation
    {
        static readonly object gate = new object();
        static readonly object subscriber = new object();
        static readonly List<PageDialog> dialogs = new List<PageDialog>();
        static Platform current;
        static bool subscribed;

        readonly Application application;
        readonly List<Page> modalStack = new List<Page>();
        readonly HashSet<Page> watched = new HashSet<Page>();
        List<Page> shown = new List<Page>();
        bool refreshing;
        bool again;

        Platform(Application application)
        {
            this.application = application;
        }

        /// <summary>
        /// The page the user sees: the top modal page, or else the main page, down through the
        /// current page of a NavigationPage and the detail of a MasterDetailPage.
        /// </summary>
        public static Page CurrentPage { get; private set; }

        /// <summary>
        /// The user's answers to the next dialogs, in order: for an alert, its accept text means
        /// accept and anything else cancel; for an action sheet, the button text; for a prompt,
        /// the text entered. With the queue empty the user cancels.
        /// </summary>
        public static ConcurrentQueue<string> Answers { get; } = new ConcurrentQueue<string>();

        /// <summary>
        /// Every dialog shown since the process started, oldest first.
        /// </summary>
        public static IReadOnlyList<PageDialog> Dialogs
        {
            get
            {
                lock (gate)
                {
                    return dialogs.ToArray();
                }
            }
        }

        IReadOnlyList<Page> INavigation.ModalStack
        {
            get { return modalStack.ToList(); }
        }

        IReadOnlyList<Page> INavigation.NavigationStack
        {
            get { return new List<Page>(); }
        }

        /// <summary>
        /// Shows the app: this screen becomes the app's modal navigation and follows its pages.
        /// </summary>
        internal static void Load(Application application)
        {
            var platform = new Platform(application);
            current = platform;
            application.NavigationProxy.Inner = platform;
            application.PropertyChanged += platform.OnApplicationPropertyChanged;
            platform.Refresh();
            application.SendStart();
        }

        internal static void SubscribeDialogs()
        {
            if (subscribed)
            {
                return;
            }
            subscribed = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, args) =>
            {
                string answer = Show("alert", args.Title, args.Message, new[] { args.Accept, args.Cancel }, args.Cancel);
                Looper.MainLooper.Post(() => args.SetResult(answer != null && answer == args.Accept));
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, args) =>
            {
                var buttons = (args.Buttons ?? new string[0]).Concat(new[] { args.Destruction, args.Cancel });
                string answer = Show("actionsheet", args.Title, null, buttons, args.Cancel);
                Looper.MainLooper.Post(() => args.SetResult(answer));
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(subscriber, Page.PromptSignalName, (page, args) =>
            {
                string answer = Show("prompt", args.Title, args.Message, new[] { args.Accept, args.Cancel }, null);
                Looper.MainLooper.Post(() => args.SetResult(answer));
            });
        }

        static string Show(string kind, string title, string message, IEnumerable<string> buttons, string cancel)
        {
            string[] shownButtons = buttons.Where(b => b != null).ToArray();
            string answer;
            if (!Answers.TryDequeue(out answer))
            {
                answer = cancel;
            }
            lock (gate)
            {
                dialogs.Add(new PageDialog(kind, title, message, shownButtons, answer));
            }
            Console.WriteLine("[" + kind + "] " + title + ": " + (message ?? string.Join(", ", shownButtons)));
            return answer;
        }

        void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
            {
                // A new main page replaces the whole screen, modal pages included.
                modalStack.Clear();
                Refresh();
            }
        }

        void OnPagePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(NavigationPage.CurrentPage) || e.PropertyName == nameof(FlyoutPage.Detail))
            {
                Refresh();
            }
        }

        /// <summary>
        /// Brings the screen up to date with the pages; a change made while pages are told they
        /// appear is taken in by another round.
        /// </summary>
        void Refresh()
        {
            if (current != this)
            {
                return;
            }
            if (refreshing)
            {
                again = true;
                return;
            }
            refreshing = true;
            try
            {
                do
                {
                    again = false;
                    Show(VisibleChain());
                }
                while (again);
            }
            finally
            {
                refreshing = false;
            }
        }

        List<Page> VisibleChain()
        {
            var chain = new List<Page>();
            Page page = modalStack.Count > 0 ? modalStack[modalStack.Count - 1] : application.MainPage;
            while (page != null)
            {
                chain.Add(page);
                if (watched.Add(page))
                {
                    page.PropertyChanged += OnPagePropertyChanged;
                }
                var navigation = page as NavigationPage;
                var flyout = page as FlyoutPage;
                page = navigation != null ? navigation.CurrentPage : flyout?.Detail;
            }
            return chain;
        }

        void Show(List<Page> chain)
        {
            foreach (var page in Enumerable.Reverse(shown).Where(p => !chain.Contains(p)).ToList())
            {
                ((IPageController)page).SendDisappearing();
            }
            var before = shown;
            shown = chain;
            foreach (var page in chain)
            {
                // A shown page has a renderer, so the requests it kept waiting (alerts) go out.
                page.IsPlatformEnabled = true;
            }
            Page visible = chain.LastOrDefault();
            if (visible != CurrentPage)
            {
                CurrentPage = visible;
                if (visible != null)
                {
                    Console.WriteLine("[page] " + visible.GetType().Name);
                }
            }
            foreach (var page in chain.Where(p => !before.Contains(p)).ToList())
            {
                ((IPageController)page).SendAppearing();
            }
        }

        Task INavigation.PushModalAsync(Page modal)
        {
            return ((INavigation)this).PushModalAsync(modal, true);
        }

        Task INavigation.PushModalAsync(Page modal, bool animated)
        {
            modalStack.Add(modal);
            Refresh();
            return Task.CompletedTask;
        }

        Task<Page> INavigation.PopModalAsync()
        {
            return ((INavigation)this).PopModalAsync(true);
        }

        Task<Page> INavigation.PopModalAsync(bool animated)
        {
            Page modal = modalStack[modalStack.Count - 1];
            modalStack.RemoveAt(modalStack.Count - 1);
            Refresh();
            return Task.FromResult(modal);
        }

        void INavigation.InsertPageBefore(Page page, Page before)
        {
            throw NotGlobal();
        }

        Task<Page> INavigation.PopAsync()
        {
            throw NotGlobal();
        }

        Task<Page> INavigation.PopAsync(bool animated)
        {
            throw NotGlobal();
        }

        Task INavigation.PopToRootAsync()
        {
            throw NotGlobal();
        }

        Task INavigation.PopToRootAsync(bool animated)
        {
            throw NotGlobal();
        }

        Task INavigation.PushAsync(Page page)
        {
            throw NotGlobal();
        }

        Task INavigation.PushAsync(Page page, bool animated)
        {
            throw NotGlobal();
        }

        void INavigation.RemovePage(Page page)
        {
            throw NotGlobal();
        }

        static Exception NotGlobal()
        {
            return new InvalidOperationException("Page navigation is not supported globally on Android, please use a NavigationPage.");
        }
    }
}
