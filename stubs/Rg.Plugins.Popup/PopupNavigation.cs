// Stands in for Rg.Plugins.Popup's PopupNavigation: the one global popup stack. A pushed popup is
// shown over the app's main page (parented to it, platform-enabled, laid out to its size) and gets
// Appearing; a removed one gets Disappearing before the task ends. The phone clicks the background
// with BackgroundClicked and reads the stack through PopupStack.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        public static PopupNavigation Instance { get; } = new PopupNavigation();

        readonly List<PopupPage> stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack => stack.ToList();

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (!Popup.IsInitialized)
                throw new InvalidOperationException("Rg.Plugins.Popup.Popup.Init() must be called before a popup is shown.");
            if (stack.Contains(page))
                throw new InvalidOperationException("The page has already been pushed.");

            var main = Application.Current?.MainPage;
            page.Parent = main;
            page.IsPlatformEnabled = true;
            foreach (var child in page.Descendants().OfType<VisualElement>())
                child.IsPlatformEnabled = true;
            if (main != null && main.Width > 0 && main.Height > 0)
                page.Layout(new Rectangle(0, 0, main.Width, main.Height));

            stack.Add(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (!stack.Remove(page))
                throw new InvalidOperationException("The page is not on the popup stack.");
            page.SendDisappearing();
            page.Parent = null;
            return Task.CompletedTask;
        }

        // The window they were shown in is gone (a new activity): no events, as nothing closes them.
        internal void Clear() => stack.Clear();

        // The phone's tap on the dimmed background around the top popup.
        public Task BackgroundClicked()
        {
            var top = stack.LastOrDefault();
            if (top == null || !top.CloseWhenBackgroundIsClicked)
                return Task.CompletedTask;
            return RemovePageAsync(top);
        }
    }
}
