// Stands in for Rg.Plugins.Popup's Popup class: Init from the Android head, and the back key
// forwarded by the activity (the top popup is closed unless it handles the key itself).
// Popups live in the window of the activity that showed them: a new activity starts with none.
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        internal static bool IsInitialized { get; private set; }

        public static void Init(object context)
        {
            IsInitialized = true;
            PopupNavigation.Instance.Clear();
        }

        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var top = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (top == null)
            {
                backPressedHandler?.Invoke();
                return false;
            }
            if (!top.SendBackButtonPressed())
                _ = PopupNavigation.Instance.RemovePageAsync(top);
            return true;
        }
    }
}
