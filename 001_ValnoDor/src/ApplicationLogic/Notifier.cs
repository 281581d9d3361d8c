/*
 * Shows tray balloon notifications using the executable's own icon, mapping a NotificationLevel to
 * a balloon icon. It is exported through MEF as both Notifier and INotifier. The tray icon is made
 * visible on the first notification and hidden and released on disposal.
 */
using ValnoDor.ApplicationLogic.Interfaces;
using System;
using System.ComponentModel.Composition;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace ValnoDor.ApplicationLogic
{
    [Export(typeof(Notifier))]
    [Export(typeof(INotifier))]
    public class Notifier : INotifier, IDisposable
    {
        private readonly NotifyIcon _notifyIcon;

        public Notifier()
        {
            _notifyIcon = new NotifyIcon();
            _notifyIcon.Icon = Icon.ExtractAssociatedIcon(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// The icon is made visible first so the balloon has a tray icon to attach to. A timeout of
        /// 0 leaves the display time to the system.
        /// </summary>
        public void Notify(string title, string message, NotificationLevel notificationLevel)
        {
            _notifyIcon.Visible = true;
            _notifyIcon.ShowBalloonTip(0, 
                title, 
                message, 
                _getIconType(notificationLevel));
        }

        /// <summary>
        /// Same as the titled overload, but with an empty title.
        /// </summary>
        public void Notify(string message, NotificationLevel notificationLevel)
        {
            _notifyIcon.Visible = true;
            _notifyIcon.ShowBalloonTip(0, 
                "", 
                message, 
                _getIconType(notificationLevel));
        }

        /// <summary>
        /// Maps levels to WPF message box images: Critical to Hand, Warning to Warning, Message to
        /// Information, anything else to None.
        /// </summary>
        static System.Windows.MessageBoxImage _getImageType(NotificationLevel notificationLevel)
        {
            switch (notificationLevel)
            {
                case NotificationLevel.Critical:
                    return System.Windows.MessageBoxImage.Hand;
                case NotificationLevel.Warning:
                    return System.Windows.MessageBoxImage.Warning;
                case NotificationLevel.Message:
                    return System.Windows.MessageBoxImage.Information;
                default:
                    return System.Windows.MessageBoxImage.None;
            }
        }


        /// <summary>
        /// Unknown levels fall back to no icon.
        /// </summary>
        private static System.Windows.Forms.ToolTipIcon _getIconType(NotificationLevel notificationLevel)
        {
            switch (notificationLevel)
            {
                case NotificationLevel.Critical:
                    return System.Windows.Forms.ToolTipIcon.Error;
                case NotificationLevel.Warning:
                    return System.Windows.Forms.ToolTipIcon.Warning;
                case NotificationLevel.Message:
                    return System.Windows.Forms.ToolTipIcon.Info;
                default:
                    return System.Windows.Forms.ToolTipIcon.None;
            }
        }

        /// <summary>
        /// Hides the icon before disposing it so it does not remain in the tray.
        /// </summary>
        public void Dispose()
        {
            _notifyIcon.Visible = false;
            _notifyIcon.Dispose();
        }
    }
}
