// Stand-in for the Windows Phone shell (Microsoft.Phone.Shell.PhoneApplicationService and
// Microsoft.Phone.Tasks launchers): the phone is not rebuilt here; only the members LightsUp and its
// start program use. The start program raises the lifetime events; launchers open nothing and print
// what the phone would open.

using System;
using System.IO.IsolatedStorage;

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode { Enabled, Disabled }

    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    /// <summary>The application's lifetime (a lifetime object of App.xaml).</summary>
    public sealed class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }

        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        /// <summary>Host: the application was started from the start screen.</summary>
        public void RaiseLaunching()
        {
            Launching?.Invoke(this, new LaunchingEventArgs());
        }

        /// <summary>Host: the application is closing; the settings are saved, as on the phone.</summary>
        public void RaiseClosing()
        {
            Closing?.Invoke(this, new ClosingEventArgs());
            IsolatedStorageSettings.SaveIfLoaded();
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public sealed class EmailComposeTask
    {
        public string To { get; set; }

        public void Show()
        {
            Console.WriteLine("[phone] e-mail compose would open: to " + To);
        }
    }

    public sealed class MarketplaceDetailTask
    {
        public string ContentIdentifier { get; set; }

        public void Show()
        {
            Console.WriteLine("[phone] marketplace detail page would open: " + (ContentIdentifier ?? "(this application)"));
        }
    }

    public sealed class MarketplaceReviewTask
    {
        public void Show()
        {
            Console.WriteLine("[phone] marketplace review page of this application would open");
        }
    }
}
