// Stands in for Xam.Plugin.Badge: SetBadge and ClearBadge set the number on the app icon, which the
// device reads from DeviceState.Badge (0 = no badge).
namespace Plugin.Badge
{
    public static class CrossBadge
    {
        public static BadgeImplementation Current { get; } = new BadgeImplementation();
    }

    public class BadgeImplementation
    {
        public void SetBadge(int badgeNumber, string title = null)
        {
            DeviceState.Badge = badgeNumber < 0 ? 0 : badgeNumber;
        }

        public void ClearBadge()
        {
            DeviceState.Badge = 0;
        }
    }

    public static class DeviceState
    {
        public static int Badge { get; set; }
    }
}
