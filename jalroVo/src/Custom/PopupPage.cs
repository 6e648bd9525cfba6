using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;

namespace _jalroVo.Custom
{
    /// <summary>
    /// Base of the app's popups: PopPopupAsync closes this popup, wherever it is in the stack.
    /// </summary>
    public class PopupPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        public Task PopPopupAsync()
        {
            return PopupNavigation.Instance.RemovePageAsync(this);
        }
    }
}
