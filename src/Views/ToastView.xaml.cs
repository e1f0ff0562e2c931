using AspectAlarmNotifier.ViewModels;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace AspectAlarmNotifier.Views
{
    /// <summary>
    /// The one pop-up, made hidden at start and shown and hidden by its view model's loop.
    /// </summary>
    public partial class ToastView : Window
    {
        private static ToastView _instance;

        /// <summary>
        /// Made on first use, on the UI thread, and not shown.
        /// </summary>
        public static ToastView Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ToastView();
                }
                return _instance;
            }
        }

        private ToastView()
        {
            InitializeComponent();

            var viewModel = new ToastViewModel(Dispatcher);
            viewModel.ShowToastDialog += ShowToast;
            viewModel.HideToastDialog += Hide;
            DataContext = viewModel;
        }

        private void ShowToast()
        {
            // Bottom right of the work area, above the tray.
            Left = SystemParameters.WorkArea.Right - Width;
            Top = SystemParameters.WorkArea.Bottom - Height;
            Show();
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            // Raised for a double click anywhere in the window, rows included.
            ((ToastViewModel)DataContext).ToastDoubleClickCommand.Execute(null);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The one instance lives as long as the program, so closing only hides it.
            e.Cancel = true;
            Hide();
        }
    }
}
