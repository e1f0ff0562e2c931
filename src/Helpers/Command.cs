/*
 * Wraps an action and an optional enabling predicate as a WPF ICommand. CanExecuteChanged
 * subscribers are attached to CommandManager.RequerySuggested, so WPF decides when bound controls
 * ask CanExecute again. No per-command notification is raised.
 */
using System;
using System.Windows.Input;

namespace AspectAlarmNotifier.Helpers
{
    public class Command : ICommand
    {
        #region Fields
        Action<object> _execute;
        Predicate<object> _canExecute;
        #endregion

        #region Constructors
        public Command(Action<object> execute)
        {
            _execute = execute;
            _canExecute = null;
        }

        public Command(Action<object> execute, Predicate<object> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }
        #endregion

        #region Implementation
        public event EventHandler CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }

        /// <summary>
        /// A command built with the one-argument constructor has a null predicate and is always
        /// enabled.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            if (_canExecute == null)
            {
                return true;
            }
            return _canExecute(parameter);
        }

        /// <summary>
        /// The predicate is not consulted here, so a direct caller runs the action even when
        /// CanExecute would return false.
        /// </summary>
        public void Execute(object parameter)
        {
            _execute(parameter);
        }
        #endregion
    }
}
