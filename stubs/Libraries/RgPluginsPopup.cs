// Stand-in for the Rg.Plugins.Popup package, which no registry here serves: popup pages that lie
// over the page on top, a popup stack the host reads, and the navigation extensions the pages call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        /// <summary>
        /// True closes the popup when its background is tapped; pages override it to stay open.
        /// </summary>
        protected virtual bool OnBackgroundClicked()
        {
            return true;
        }

        /// <summary>
        /// Called by the host for a tap on the background.
        /// </summary>
        public void SendBackgroundClick()
        {
            if (OnBackgroundClicked())
                PopupNavigation.RemovePageAsync(this);
        }
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        static readonly List<PopupPage> stack = new List<PopupPage>();

        /// <summary>
        /// The open popups, bottom first.
        /// </summary>
        public static IReadOnlyList<PopupPage> PopupStack => stack;

        public static Task PushAsync(PopupPage page, bool animate = true)
        {
            var under = PageOnTop();
            page.Parent = Application.Current;
            ((NavigationProxy)page.Navigation).Inner = under?.Navigation;
            // DisplayAlert waits until the page is platform enabled.
            page.IsPlatformEnabled = true;
            stack.Add(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public static Task PopAsync(bool animate = true)
        {
            return RemovePageAsync(stack.LastOrDefault(), animate);
        }

        public static Task PopAllAsync(bool animate = true)
        {
            while (stack.Count > 0)
                RemovePageAsync(stack.Last(), animate);
            return Task.CompletedTask;
        }

        /// <summary>
        /// A page that is not open (never pushed, or already popped) throws, as on the device.
        /// </summary>
        public static Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (page != null && !stack.Remove(page))
                throw new InvalidOperationException("The popup page is not open.");
            page?.SendDisappearing();
            return Task.CompletedTask;
        }

        /// <summary>
        /// The page the user sees under the popups: the last modal page, else the main page,
        /// followed down through navigation, flyout (master-detail) and tabbed pages.
        /// </summary>
        static Page PageOnTop()
        {
            var page = Application.Current?.MainPage;
            if (page == null)
                return null;
            if (page.Navigation.ModalStack.Count > 0)
                page = page.Navigation.ModalStack.Last();
            while (true)
            {
                if (page is NavigationPage navigationPage)
                    page = navigationPage.CurrentPage;
                else if (page is FlyoutPage flyoutPage)
                    page = flyoutPage.Detail;
                else if (page is TabbedPage tabbedPage)
                    page = tabbedPage.CurrentPage;
                else
                    return page;
            }
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true)
        {
            return PopupNavigation.PushAsync(page, animate);
        }

        public static Task PopAllPopupAsync(this INavigation navigation, bool animate = true)
        {
            return PopupNavigation.PopAllAsync(animate);
        }
    }
}
