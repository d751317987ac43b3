// Stand-in for the Rg.Plugins.Popup package: the popup stack, and the INavigation extension that pushes onto it.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);
    }

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupStackNavigation();
    }

    /// <summary>
    /// Keeps the open popups, last pushed on top. A pushed popup appears; a popped one disappears
    /// and is let go.
    /// </summary>
    public class PopupStackNavigation : IPopupNavigation
    {
        readonly List<PopupPage> stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (stack)
                {
                    return stack.ToArray();
                }
            }
        }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
            {
                throw new ArgumentNullException(nameof(page));
            }

            lock (stack)
            {
                if (stack.Contains(page))
                {
                    throw new InvalidOperationException("The popup is already open.");
                }

                stack.Add(page);
            }

            // Shown over the main page: it hangs under the application, and is on the platform
            // when the main page is, so its alerts go where the main page's go.
            if (page.Parent == null)
            {
                page.Parent = Application.Current;
            }

            if (Application.Current?.MainPage?.IsPlatformEnabled == true)
            {
                page.IsPlatformEnabled = true;
            }

            Console.WriteLine($"[Popup] Push {page.GetType().Name}");
            ((IPageController)page).SendAppearing();
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            PopupPage page;
            lock (stack)
            {
                if (stack.Count == 0)
                {
                    throw new InvalidOperationException("No popup is open.");
                }

                page = stack[stack.Count - 1];
                stack.RemoveAt(stack.Count - 1);
            }

            Console.WriteLine($"[Popup] Pop {page.GetType().Name}");
            ((IPageController)page).SendDisappearing();
            if (page.Parent == Application.Current)
            {
                page.Parent = null;
            }

            return Task.CompletedTask;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtensions
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true)
        {
            return PopupNavigation.Instance.PushAsync(page, animate);
        }
    }
}
