// Stand-in for the phone's own libraries: Microsoft.Phone.Shell (application bar, lifetime service),
// Microsoft.Phone.Tasks (launchers), Microsoft.Phone.Info (device data). Written from the project's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Markup;
using WindowsPhone.StandIn;

namespace Microsoft.Phone.Shell
{
    public interface IApplicationBar
    {
        IList Buttons { get; }
        IList MenuItems { get; }
    }

    [ContentProperty("Buttons")]
    public class ApplicationBar : IApplicationBar
    {
        public IList Buttons { get; } = new List<object>();
        public IList MenuItems { get; } = new List<object>();
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public event EventHandler Click;

        internal void PerformClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }

    public sealed class LaunchingEventArgs : EventArgs { }
    public sealed class ClosingEventArgs : EventArgs { }
    public sealed class ActivatedEventArgs : EventArgs { }
    public sealed class DeactivatedEventArgs : EventArgs { }

    /// <summary>Raises the app's lifetime events when the host says so.</summary>
    public class PhoneApplicationService
    {
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;

        internal void RaiseLaunching() => Launching?.Invoke(this, new LaunchingEventArgs());
        /// <summary>
        /// Only Launching and Closing can be raised here, so Activated and Deactivated never fire.
        /// The phone raises them when the app is switched away from and resumed.
        /// </summary>
        internal void RaiseClosing() => Closing?.Invoke(this, new ClosingEventArgs());
    }
}

namespace Microsoft.Phone.Tasks
{
    public class WebBrowserTask
    {
        public string URL { get; set; }
        public void Show() => Screen.Show("browser", URL);
    }

    public enum MarketplaceContentType { Applications = 1 }

    public class MarketplaceDetailTask
    {
        public string ContentIdentifier { get; set; }
        public MarketplaceContentType ContentType { get; set; }
        public void Show() => Screen.Show("marketplace", ContentIdentifier);
    }

    public class SmsComposeTask
    {
        public string Body { get; set; }
        public void Show() => Screen.Show("sms", Body);
    }

    public class EmailComposeTask
    {
        public string Body { get; set; }
        public void Show() => Screen.Show("email", Body);
    }
}

namespace Microsoft.Phone.Info
{
    /// <summary>Device data, read from this machine.</summary>
    public static class DeviceExtendedProperties
    {
        public static object GetValue(string propertyName) =>
            TryGetValue(propertyName, out var value) ? value : throw new ArgumentOutOfRangeException(nameof(propertyName));

        public static bool TryGetValue(string propertyName, out object propertyValue)
        {
            propertyValue = null;
            switch (propertyName)
            {
                case "DeviceUniqueId":
                    propertyValue = SHA1.HashData(Encoding.UTF8.GetBytes(ReadFile("/etc/machine-id") ?? Environment.MachineName));
                    break;
                case "DeviceName":
                    propertyValue = Environment.MachineName;
                    break;
                case "DeviceManufacturer":
                    propertyValue = ReadFile("/sys/class/dmi/id/sys_vendor") ?? "unknown";
                    break;
                case "DeviceFirmwareVersion":
                    propertyValue = Environment.OSVersion.VersionString;
                    break;
                case "DeviceHardwareVersion":
                    propertyValue = (ReadFile("/sys/class/dmi/id/product_name") ?? "") + " " + RuntimeInformation.ProcessArchitecture;
                    break;
                case "DeviceTotalMemory":
                    propertyValue = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
                    break;
                case "ApplicationCurrentMemoryUsage":
                    propertyValue = Environment.WorkingSet;
                    break;
                case "ApplicationPeakMemoryUsage":
                    propertyValue = Process.GetCurrentProcess().PeakWorkingSet64;
                    break;
            }
            return propertyValue != null;
        }

        private static string ReadFile(string path) => File.Exists(path) ? File.ReadAllText(path).Trim() : null;
    }

    /// <summary>No account is signed in on this phone, so there is no ANID.</summary>
    public static class UserExtendedProperties
    {
        public static bool TryGetValue(string propertyName, out object propertyValue)
        {
            propertyValue = null;
            return false;
        }
    }
}

namespace System.IO.IsolatedStorage
{
    /// <summary>The app's settings: one thread-safe dictionary for the run.</summary>
    public sealed class IsolatedStorageSettings
    {
        /// <summary>
        /// Values live only in memory for this run, and there is no Save. The phone's settings are
        /// kept in isolated storage between runs.
        /// </summary>
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private IsolatedStorageSettings() { }

        public static IsolatedStorageSettings ApplicationSettings { get; } = new IsolatedStorageSettings();

        public object this[string key]
        {
            get { lock (_values) return _values[key]; }
            set { lock (_values) _values[key] = value; }
        }

        public bool Contains(string key) { lock (_values) return _values.ContainsKey(key); }
        public void Add(string key, object value) { lock (_values) _values.Add(key, value); }
        public bool Remove(string key) { lock (_values) return _values.Remove(key); }
    }
}

namespace System.Net
{
    public static class HttpUtility
    {
        public static string UrlEncode(string url) => System.Web.HttpUtility.UrlEncode(url);
    }
}

namespace System.ComponentModel
{
    public static class DesignerProperties
    {
        public static bool IsInDesignTool => false;
    }
}
