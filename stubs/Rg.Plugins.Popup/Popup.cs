// Stand-in for Rg.Plugins.Popup: a popup page is a content page kept on a popup stack above the
// app's pages. Pushing shows it (Appearing, one line on standard output), popping hides it.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        readonly List<PopupPage> stack = new List<PopupPage>();

        public static PopupNavigation Instance { get; } = new PopupNavigation();

        /// <summary>
        /// The popups showing, the bottom one first.
        /// </summary>
        public IReadOnlyList<PopupPage> PopupStack
        {
            get { return stack.AsReadOnly(); }
        }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            stack.Add(page);
            // The page sits above the app's pages, so it looks up the app's resources.
            page.Parent = Application.Current;
            // Shown on the screen, so the page may show alerts.
            page.IsPlatformEnabled = true;
            Console.WriteLine("[popup] " + page.GetType().Name);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            if (stack.Count == 0)
            {
                throw new InvalidOperationException("The popup stack is empty.");
            }
            var page = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            page.SendDisappearing();
            return Task.CompletedTask;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true)
        {
            return PopupNavigation.Instance.PushAsync(page, animate);
        }

        public static Task PopPopupAsync(this INavigation navigation, bool animate = true)
        {
            return PopupNavigation.Instance.PopAsync(animate);
        }
    }
}
