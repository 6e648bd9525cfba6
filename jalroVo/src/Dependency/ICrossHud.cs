/*
 * Platform service for progress, error, success and toast overlays, with timeouts defaulting to 2.
 */
namespace _jalroVo.Dependency
{
    public interface ICrossHud
    {
        void Show(string message = null);

        void ShowError(string message = null, int timeout = 2);

        void ShowSuccess(string message = null, int timeout = 2);

        void ShowToast(string message = null, int timeout = 2);

        void Dismiss();
    }
}
