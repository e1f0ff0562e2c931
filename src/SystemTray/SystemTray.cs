using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;

namespace AspectAlarmNotifier.SystemTray
{
    /// <summary>
    /// Single application context owning the tray icon and a repeating callback that runs the
    /// controller on the UI thread.
    /// </summary>
    public class SystemTray : ApplicationContext, IDisposable
    {
        #region Singleton
        private static SystemTray _systemTray;
        private static object _lock = new object();
        /// <summary>
        /// Created lazily under a lock so concurrent first calls get one instance.
        /// </summary>
        public static SystemTray Instance
        {
            get
            {
                lock (_lock)
                {
                    if (_systemTray != null) { return _systemTray; }

                    _systemTray = new SystemTray();

                    return _systemTray;
                }
            }
        }
        #endregion

        #region Dispose
        private bool _disposed = false;

        protected override void Dispose(bool disposing)
        {
            // Return immediately if already disposed
            if (_disposed) return;

            // Clean up
            if (disposing) { Destroy(); }

            // Indicate complete
            _disposed = true;
        }
        #endregion

        #region Controller
        private ISystemTrayController _controller;
        #endregion

        #region Notify Icon
        private System.ComponentModel.IContainer _components;
        private NotifyIcon _notifyIcon;
        #endregion

        #region Create
        /// <summary>
        /// Must be called once before the message loop starts; Create uses the controller
        /// immediately.
        /// </summary>
        public void Initialize(ISystemTrayController controller)
        {
            // Store the controller.
            _controller = controller;

            // Create the action (NotifyIcon).
            Create();
        }

        private void Create()
        {
            // Create the component container.
            _components = new System.ComponentModel.Container();

            // Create the notfy icon.
            _notifyIcon = new NotifyIcon(_components) {
                ContextMenuStrip = new ContextMenuStrip(),
                Icon = _controller.DefaultIcon(),
                Visible = true
            };

            // Populate the context menu.
            _controller.PopulateMenuStrip(_notifyIcon);

            // Hook the event callbacks.
            _notifyIcon.DoubleClick += _controller.DoubleClick;
            _notifyIcon.MouseUp += _controller.MouseUp;

            // Declare interval.
            int interval = _controller.CallbackInterval;

            // Enforce minimum value.
            if (interval < 50) { interval = 50; }

            // Start the timer.
            StartTimer(interval);
        }
        #endregion

        #region Destroy
        /// <summary>
        /// Assumes Initialize ran; otherwise the notify icon is null here.
        /// </summary>
        private void Destroy()
        {
            // Stop the interval timer.
            StopTimer();

            // Hide and destroy.
            _notifyIcon.Visible = false;
            _notifyIcon.Dispose();
        }
        #endregion

        #region Timer
        #region Task
        Task _intervalTask;
        #endregion

        #region Cancellation Token
        CancellationTokenSource _cancellation;
        #endregion

        #region Start Timer
        private void StartTimer(int interval)
        {
            // Create cancellation token.
            _cancellation = new CancellationTokenSource();
            var ct = _cancellation.Token;

            // Start task.
            // Ensure UI access within the continuation is executed on the UI thread.
            _intervalTask = Task.Factory.StartNew(async () =>
            {
                // Loop until cancelled.
                while (!ct.IsCancellationRequested)
                {
                    // Wait approximately the specified interval.
                    await Task.Delay(interval, ct);

                    // Exit if cancelled
                    if (ct.IsCancellationRequested) break;

                    // Invoke on the UI thread.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                            // Run specified callback method.
                            _controller.Callback(_notifyIcon);
                    });
                }
            },
            ct,
            TaskCreationOptions.None,
            TaskScheduler.FromCurrentSynchronizationContext()
            );
        }
        #endregion

        #region StopTimer
        private void StopTimer()
        {
            // Stop the task (timer).
            if (_cancellation != null)
            {
                // Cancel the token.
                _cancellation.Cancel();
                try
                {
                    // Wait for the task to finish,
                    _intervalTask.Wait();
                }
                catch (AggregateException exceptions)
                {
                    // Process all captured exceptions.
                    foreach (var ex in exceptions.InnerExceptions)
                    {
                        // Log the issue.
                        Console.WriteLine(exceptions.Message + " " + ex.Message);
                    }
                }
                finally
                {
                    // Dispose of the token.
                    _cancellation.Dispose();
                }
            }
        }
        #endregion
        #endregion
    }
}
