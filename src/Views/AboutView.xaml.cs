/*
 * Opens the About window by handing Utility.ShowOrBringToFront a factory rather than a built
 * window. The window shows the executing assembly's version, and OK closes it.
 */
using AspectAlarmNotifier.Helpers;
using System.Reflection;
using System.Windows;

namespace AspectAlarmNotifier.Views
{
    public partial class AboutView : Window
    {
        public static void ShowAbout()
        {
            Utility.ShowOrBringToFront(() => new AboutView());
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
    }
}
