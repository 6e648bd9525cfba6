/*
 * Platform-specific services: density, version, status bar height, connectivity, notification
 * registration and saving images to the gallery.
 */
using System.Threading.Tasks;


namespace _jalroVo.Dependency
{
    public interface IPlatform
    {
        string GetDensity();
        void RegisterNotification();

        string GetVersion();

        double GetStatusBarHeight();


        bool IsOnline();

        Task SalvaImmagineDaUrlInGalleria(string url);
    }
}
