/*
 * Fills two grids from the AlarmsModel and CommunicationFailuresModel singletons when the window
 * opens, and again each time either store raises its change event. Double-clicking a row of either
 * kind opens the alarms page of that row's target. The constructor attaches the handlers and
 * OnClosed detaches them, so the window is refreshed only while it is open.
 */
using AspectAlarmNotifier.Helpers;
using AspectAlarmNotifier.Models;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AspectAlarmNotifier.Views
{
    /// <summary>
    /// Every stored alarm and communication failure, toasted or not.
    /// </summary>
    public partial class AlarmsView : Window
    {
        public static void ShowAlarms()
        {
            Utility.ShowOrBringToFront(() => new AlarmsView());
        }

        private AlarmsView()
        {
            InitializeComponent();

            UpdateAlarms();
            UpdateCommunicationFailures();
            AlarmsModel.Instance.AlarmsChanged += UpdateAlarms;
            CommunicationFailuresModel.Instance.CommunicationFailuresChanged += UpdateCommunicationFailures;
        }

        private void UpdateAlarms()
        {
            // Each grid binds to a copy taken while holding the store's own list lock, so later
            // changes to the shared list don't reach the bound list.
            lock (AlarmsModel.Instance.Alarms)
            {
                alarmsGrid.ItemsSource = AlarmsModel.Instance.Alarms.ToList();
            }
        }

        private void UpdateCommunicationFailures()
        {
            lock (CommunicationFailuresModel.Instance.CommunicationFailures)
            {
                communicationFailuresGrid.ItemsSource = CommunicationFailuresModel.Instance.CommunicationFailures.ToList();
            }
        }

        private void Row_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var item = ((DataGridRow)sender).Item;
            // A row holds either an alarm or a communication failure, and both carry the Target
            // whose AlarmsUrl is opened.
            var target = (item as AlarmDataModel)?.Target ?? (item as CommunicationFailureDataModel)?.Target;
            Utility.LaunchWebSite(target.AlarmsUrl);
        }

        protected override void OnClosed(EventArgs e)
        {
            // The singletons outlive this window, so without unsubscribing they would keep the
            // closed window alive and keep refilling its grids.
            AlarmsModel.Instance.AlarmsChanged -= UpdateAlarms;
            CommunicationFailuresModel.Instance.CommunicationFailuresChanged -= UpdateCommunicationFailures;
            base.OnClosed(e);
        }
    }
}
