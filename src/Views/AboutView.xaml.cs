using AspectAlarmNotifier.Helpers;
using System;
using System.Reflection;
using System.Windows;

namespace AspectAlarmNotifier.Views
{
    public partial class AboutView : Window
    {
        private static AboutView _instance;

        public static void ShowAbout()
        {
            if (_instance != null)
            {
                Utility.BringToFront(_instance);
                return;
            }

            _instance = new AboutView();
            _instance.Show();
        }

        private AboutView()
        {
            InitializeComponent();
            versionText.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            _instance = null;
            base.OnClosed(e);
        }
    }
}
