using System;
using System.Drawing;
using System.Windows.Forms;

namespace AspectAlarmNotifier.SystemTray
{
    /// <summary>
    /// Implementations supply the tray icon, its menu, click handling and a periodic callback that
    /// receives the same NotifyIcon to update.
    /// </summary>
    public interface ISystemTrayController
    {
        /// <summary>
        /// Default system tray icon.
        /// </summary>
        Icon DefaultIcon();


        /// <summary>
        /// Populate a system tray context menu.
        /// </summary>
        void PopulateMenuStrip(NotifyIcon notifyIcon);


        /// <summary>
        /// Double-click handling.
        /// </summary>
        void DoubleClick(object sender, EventArgs e);


        /// <summary>
        /// Mouse-up handling.
        /// </summary>
        void MouseUp(object sender, MouseEventArgs e);


        /// <summary>
        /// Background callback interval, in milliseconds.
        /// </summary>
        int CallbackInterval { get; }


        /// <summary>
        /// Background callback.
        /// </summary>
        void Callback(NotifyIcon notifyIcon);
    }
}
