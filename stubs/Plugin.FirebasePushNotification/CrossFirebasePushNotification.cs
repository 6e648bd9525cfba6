// Stands in for Plugin.FirebasePushNotification: Subscribe and UnsubscribeAll keep the set of topics the
// app listens to (DeviceState.Topics, readable by the device); no message is ever pushed.
using System;
using System.Collections.Generic;

namespace Plugin.FirebasePushNotification
{
    public static class CrossFirebasePushNotification
    {
        public static FirebasePushNotificationManager Current { get; } = new FirebasePushNotificationManager();
    }

    public class FirebasePushNotificationManager
    {
        public void Subscribe(string topic)
        {
            if (string.IsNullOrEmpty(topic))
                throw new ArgumentException("A topic name is required.", nameof(topic));
            lock (DeviceState.Topics)
                DeviceState.Topics.Add(topic);
        }

        public void UnsubscribeAll()
        {
            lock (DeviceState.Topics)
                DeviceState.Topics.Clear();
        }
    }

    public static class DeviceState
    {
        public static HashSet<string> Topics { get; } = new HashSet<string>();
    }
}
