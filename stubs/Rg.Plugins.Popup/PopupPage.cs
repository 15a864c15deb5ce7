// Stand-in for the Rg.Plugins.Popup plugin, which the NuGet registry here does not serve: a page shown
// above the main page. The stand-in phone draws the top of PopupNavigation.PopupStack over the screen.
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        /// <summary>
        /// Called when the user taps outside the popup; true closes it.
        /// </summary>
        protected virtual bool OnBackgroundClicked()
        {
            return true;
        }
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        private static readonly List<PopupPage> stack = new List<PopupPage>();

        /// <summary>
        /// The open popups, the top one last.
        /// </summary>
        public static IReadOnlyList<PopupPage> PopupStack => stack;

        internal static void Push(PopupPage page)
        {
            stack.Add(page);
        }

        internal static void Pop()
        {
            if (stack.Count > 0)
            {
                stack.RemoveAt(stack.Count - 1);
            }
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtensions
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true)
        {
            PopupNavigation.Push(page);
            return Task.CompletedTask;
        }

        public static Task PopPopupAsync(this INavigation navigation, bool animate = true)
        {
            PopupNavigation.Pop();
            return Task.CompletedTask;
        }
    }
}
