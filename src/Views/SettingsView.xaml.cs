using AspectAlarmNotifier.Helpers;
using AspectAlarmNotifier.Models;
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;

namespace AspectAlarmNotifier.Views
{
    /// <summary>
    /// Edits a copy of the settings; only Save puts it into the store.
    /// </summary>
    public partial class SettingsView : Window
    {
        public static void ShowSettings()
        {
            Utility.ShowOrBringToFront(() => new SettingsView());
        }

        private SettingsView()
        {
            InitializeComponent();

            // Opened from the Windows Forms message loop, so its text boxes need the keyboard forwarded.
            ElementHost.EnableModelessKeyboardInterop(this);

            // The store's own serializer makes the copy.
            DataContext = JsonConvert.DeserializeObject<SettingsModel>(JsonConvert.SerializeObject(SettingsModel.Instance));
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            targetsGrid.CommitEdit(DataGridEditingUnit.Row, true);

            var edited = (SettingsModel)DataContext;
            var settings = SettingsModel.Instance;
            settings.AspectTargets = edited.AspectTargets;
            settings.SoundFile = edited.SoundFile;
            settings.SoundMode = edited.SoundMode;
            settings.ContinuousSoundDelay = edited.ContinuousSoundDelay;
            settings.RequestTimeout = edited.RequestTimeout;

            // Poll the changed targets at once.
            edited.AspectTargets.ForEach(a => a.ForcePollFlag());

            settings.Save();
            settings.NotifySettingsChanged();
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
