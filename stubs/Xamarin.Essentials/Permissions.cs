// Stands in for Xamarin.Essentials.Permissions: the check and the request both answer with what the
// phone's user grants (DeviceState.PermissionsGranted).
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public static class Permissions
    {
        public abstract class BasePermission { }

        public class LocationWhenInUse : BasePermission { }

        public class StorageWrite : BasePermission { }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
            => Task.FromResult(Status);

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
            => Task.FromResult(Status);

        static PermissionStatus Status => DeviceState.PermissionsGranted ? PermissionStatus.Granted : PermissionStatus.Denied;
    }
}
