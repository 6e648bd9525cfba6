// The phone's state behind this Xam.Plugin.Media stand-in: the picture file the camera would shoot and
// the gallery would offer (set by the device); null means the user cancels.
namespace Plugin.Media
{
    public static class DeviceState
    {
        public static string PictureFile { get; set; }
    }
}
