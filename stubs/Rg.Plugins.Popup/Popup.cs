// Replacement for Rg.Plugins.Popup, which the registry does not serve: one stack of popup pages
// above the pages. The platform (the Forms host) shows them, sending Appearing when a popup
// opens and Disappearing when it closes.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        static readonly List<PopupPage> stack = new List<PopupPage>();

        public static IReadOnlyList<PopupPage> PopupStack => stack;

        public static event Action<PopupPage> Pushed;
        public static event Action<PopupPage> Removed;

        /// <summary>A popup already shown stays shown once.</summary>
        public static Task PushAsync(PopupPage page)
        {
            if (!stack.Contains(page))
            {
                stack.Add(page);
                Pushed?.Invoke(page);
            }
            return Task.CompletedTask;
        }

        public static Task RemovePageAsync(PopupPage page)
        {
            if (stack.Remove(page))
                Removed?.Invoke(page);
            return Task.CompletedTask;
        }

        /// <summary>Drops every popup without showing anything (a new app instance).</summary>
        public static void Clear()
        {
            stack.Clear();
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true)
        {
            return PopupNavigation.PushAsync(page);
        }

        public static Task RemovePopupPageAsync(this INavigation sender, PopupPage page, bool animate = true)
        {
            return PopupNavigation.RemovePageAsync(page);
        }
    }
}
