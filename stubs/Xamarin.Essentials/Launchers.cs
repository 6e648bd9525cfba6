// Stands in for Xamarin.Essentials' Launcher, Map, Email, Sms and Vibration: each request the app
// makes to another app (browser, maps, mail, messages) or to the phone is recorded in
// DeviceState.Asked, where the device shows it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Only the parameterless constructor exists here, unlike Xamarin.Essentials, which also offers
    /// constructors taking a message and an inner exception.
    /// </summary>
    public class FeatureNotSupportedException : NotSupportedException { }

    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            DeviceState.Ask("launcher " + new Uri(uri).OriginalString);
            return Task.CompletedTask;
        }
    }

    public enum NavigationMode { None, Default, Bicycling, Driving, Transit, Walking }

    public class MapLaunchOptions
    {
        public string Name { get; set; }
        public NavigationMode NavigationMode { get; set; }
    }

    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            if (location == null)
                throw new ArgumentNullException(nameof(location));
            DeviceState.Ask(string.Format(CultureInfo.InvariantCulture, "map {0},{1} {2} {3}",
                location.Latitude, location.Longitude, options?.NavigationMode ?? NavigationMode.None, options?.Name));
            return Task.CompletedTask;
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            if (!DeviceState.MailApp)
                throw new FeatureNotSupportedException();
            DeviceState.Ask("email to " + string.Join(",", message?.To ?? new List<string>()) + " subject " + message?.Subject + ": " + message?.Body);
            return Task.CompletedTask;
        }
    }

    public class SmsMessage
    {
        public SmsMessage(string body, string recipient)
        {
            Body = body;
            if (!string.IsNullOrWhiteSpace(recipient))
                Recipients.Add(recipient);
        }

        public string Body { get; set; }
        public List<string> Recipients { get; set; } = new List<string>();
    }

    public static class Sms
    {
        /// <summary>
        /// Never fails here, whatever the phone offers, unlike Xamarin.Essentials, which throws
        /// FeatureNotSupportedException where composing a message is not supported.
        /// </summary>
        public static Task ComposeAsync(SmsMessage message)
        {
            DeviceState.Ask("sms to " + string.Join(",", message?.Recipients ?? new List<string>()) + ": " + message?.Body);
            return Task.CompletedTask;
        }
    }

    public static class Vibration
    {
        /// <summary>
        /// Nothing vibrates and no vibration permission is needed; the duration in milliseconds is
        /// only recorded.
        /// </summary>
        public static void Vibrate(double duration)
        {
            if (duration < 0)
                throw new ArgumentOutOfRangeException(nameof(duration));
            DeviceState.Ask(string.Format(CultureInfo.InvariantCulture, "vibrate {0}ms", duration));
        }
    }
}
