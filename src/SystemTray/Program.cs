using AspectAlarmNotifier.Controller;
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace AspectAlarmNotifier.SystemTray
{
    class Program
    {
        [STAThread]
        static void Main()
        {
            // Using the GUID of this program's Program type as a unique mutex name, see if an existing instance is running.
            string mutexName = typeof(Program).GUID.ToString();
            bool createNew;
            using (Mutex mutex = new Mutex(false, mutexName, out createNew))
            {
                // If mutext exists, simply exit.
                if (createNew == false) { return; }

                // IMPORTANT:
                // Call Application.EnableVisualStyles() and Application.SetCompatibleTextRenderingDefault(false) before creating the first window/control, 
                // which also includes creating/instantiating a form or control to obtain properties such as Handle for use as an Owner, 
                // and Invoking control methods from multiple threads.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                try
                {
                    // Create a WPF application object if none currently exists.
                    if (System.Windows.Application.Current == null) { new System.Windows.Application(); }

                    // Create the system tray controller.
                    var controller = new SystemTrayController();

                    // Create and initialize the singleton action with the instantiated controller.
                    var systemTray = SystemTray.Instance;
                    systemTray.Initialize(controller);

                    // Start the controller.
                    controller.Start();

                    // Start the application loop.
                    Application.Run(systemTray);

                    // Stop the controller.
                    controller.Stop();
                }
                catch (Exception ex)
                {
                    // Something went wrong, let us know with a error message box for now as don't have logging yet.
                    MessageBox.Show(ex.Message, "Error");
                }
            }
        }
    }
}
