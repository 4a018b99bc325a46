/*
 * Adapts a pair of delegates to ICommand so view models can bind actions without a command class
 * each: Execute calls the stored action and CanExecute asks the optional predicate.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace FENRAVO.WpfApp.Common
{
    // http://msdn.microsoft.com/en-us/magazine/dd419663.aspx#id0090030
    public class RelayCommand : ICommand
    {
        #region Fields

        readonly Action<object> mExecute;
        readonly Predicate<object> mCanExecute;

        #endregion // Fields

        #region Constructors

        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // The action is required; only the predicate may be null.
            if (execute == null)
                throw new ArgumentNullException("execute");

            mExecute = execute;
            mCanExecute = canExecute;
        }
        #endregion // Constructors

        #region ICommand Members
        [DebuggerStepThrough]
        public virtual bool CanExecute(object parameter)
        {
            // With no predicate the command is always enabled.
            return mCanExecute == null || mCanExecute(parameter);
        }

        /// <summary>
        /// Forwarding to RequerySuggested lets WPF's command manager decide when bound controls
        /// re-check CanExecute, so the class never raises the event itself.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public virtual void Execute(object parameter)
        {
            mExecute(parameter);
        }
        #endregion // ICommand Members
    }
}
