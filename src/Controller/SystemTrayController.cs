/*
 * Drives the notification-area icon. It fills the icon's context menu with Alarms, Settings, About
 * and Exit items, and opens the alarms window on a double-click or a left-button release. On each
 * timer callback it makes the icon blink while any alarm or communication failure is stored. Start
 * and Stop pass straight through to the shared AlarmController. The blink phase is kept in one
 * field that Callback toggles, so the icon alternates once per call.
 */
using AspectAlarmNotifier.Helpers;
using AspectAlarmNotifier.Models;
using AspectAlarmNotifier.Views;
using System;
using System.Windows.Forms;

namespace AspectAlarmNotifier.Controller
{
  class SystemTrayController : SystemTray.ISystemTrayController
  {
    public SystemTrayController()
    {
      _ = ToastView.Instance;    // Instantiate, but don't show

    }

    public System.Drawing.Icon DefaultIcon()
    {
      return Properties.Resources.NoAlarmIcon;
    }

    public void PopulateMenuStrip(NotifyIcon notifyIcon)
    {
      notifyIcon.ContextMenuStrip.Items.Add(ToolStripMenuItemWithHandler("Alarms", "Show Active Alarms", ShowAlarms));
      notifyIcon.ContextMenuStrip.Items.Add(new ToolStripSeparator());
      notifyIcon.ContextMenuStrip.Items.Add(ToolStripMenuItemWithHandler("Settings", "Show General and Communication Settings", ShowSettings));
      notifyIcon.ContextMenuStrip.Items.Add(ToolStripMenuItemWithHandler("About", "Show About Information", ShowAbout));
      notifyIcon.ContextMenuStrip.Items.Add(new ToolStripSeparator());
      notifyIcon.ContextMenuStrip.Items.Add(ToolStripMenuItemWithHandler("Exit", "Exit", Exit));
    }

    public void DoubleClick(object sender, EventArgs e)
    {
      ShowAlarms(sender, e);
    }

    public void MouseUp(object sender, MouseEventArgs e)
    {
      if (e.Button == MouseButtons.Left)
      {
        ShowAlarms(sender, e);
      }
    }

    /// <summary>
    /// Sets how often Callback runs; each run while alarms exist flips the icon once, so one full
    /// on/off blink takes two callbacks.
    /// </summary>
    public int CallbackInterval => 1000;

    // Called regularly while on the main (UI) thread

    public void Callback(NotifyIcon notifyIcon)
    {
      bool hasAlarms = false;
      // The alarms collection is locked first and the failures collection second, so both counts
      // are read while neither can be changed through these locks. Other code that takes both
      // locks should take them in this order, or two threads could each hold one and wait for the
      // other.
      lock (FileStorageSingletonBase<AlarmsModel>.Instance.Alarms)
      {
        lock (FileStorageSingletonBase<CommunicationFailuresModel>.Instance.CommunicationFailures)
        {
          hasAlarms = FileStorageSingletonBase<AlarmsModel>.Instance.Alarms.Count > 0 || FileStorageSingletonBase<CommunicationFailuresModel>.Instance.CommunicationFailures.Count > 0;
        }
      }

      // While alarms exist, each call flips the phase: a false phase becomes true and shows
      // AlarmIcon, the next call shows NoAlarmIcon, and so on.
      if (hasAlarms)
      {
        _alarmPresentationState = !_alarmPresentationState;
        if (_alarmPresentationState)
        {
          notifyIcon.Icon = Properties.Resources.AlarmIcon;
        }
        else
        {
          notifyIcon.Icon = Properties.Resources.NoAlarmIcon;
        }
      }
      else
      {
        // Resetting the phase means the first callback after alarms reappear always starts by
        // showing AlarmIcon.
        _alarmPresentationState = false;
        notifyIcon.Icon = Properties.Resources.NoAlarmIcon;
      }
    }

    private ToolStripMenuItem ToolStripMenuItemWithHandler(string displayText, string tooltipText, EventHandler eventHandler)
    {
      var item = new ToolStripMenuItem(displayText);
      item.ToolTipText = tooltipText;
      // A null handler gives an item that does nothing when clicked.
      if (eventHandler != null)
      {
        item.Click += eventHandler;
      }
      return item;
    }

    public void Start()
    {
      // Reads System.Windows.Application.Current, so a WPF Application must exist before Start is
      // called.
      AlarmController.Instance.Start(System.Windows.Application.Current.Dispatcher);
    }

    public void Stop()
    {
      AlarmController.Instance.Stop();
    }

    private void ShowSettings(object sender, System.EventArgs e)
    {
      SettingsView.ShowSettings();
    }

    private void ShowAlarms(object sender, System.EventArgs e)
    {
      AlarmsView.ShowAlarms();
    }

    private void ShowAbout(object sender, System.EventArgs e)
    {
      AboutView.ShowAbout();
    }

    private void Exit(object sender, System.EventArgs e)
    {
      // Settings are written to storage before the application is told to exit, so changes made in
      // the settings window are kept.
      FileStorageSingletonBase<SettingsModel>.Instance.Save();
      Application.Exit();
    }

    /// <summary>
    /// Blink phase shared across Callback calls; true means the alarm icon is the one currently
    /// shown.
    /// </summary>
    private bool _alarmPresentationState = false;
  }
}
