using System;
using System.Windows.Input;

#if TBMGR
namespace tbmgr.Common
#else
namespace tcshext.Common
#endif
{
    /// <summary>
    /// Provides a command object which can be bound in XAML to event source.
    /// </summary>
    public class CommandBase : ICommand
    {
        #region Fields
        /// <summary>
        /// Reference to the implementation method to call.
        /// </summary>
        private readonly Action<object> execute;

        /// <summary>
        /// Reference to the implementation method to determine if the command can be executed.
        /// </summary>
        private readonly Predicate<object> canExecute;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes the command.
        /// </summary>
        /// <param name="executeDelegate">A reference to the method to execute.</param>
        /// <param name="canExecuteDelegate">A reference to the method indicating if a command 
        /// can be executed.</param>
        public CommandBase(Action<object> executeDelegate, Predicate<object> canExecuteDelegate = null)
        {
            // execute is not null-checked here; a null delegate fails only when the command is
            // executed.
            this.execute = executeDelegate;
            this.canExecute = canExecuteDelegate;
        }
        #endregion

        #region ICommand Members

        /// <summary>
        /// Determines whether the implementation method can be executed.
        /// </summary>
        /// <returns>True if the implementation method can be executed; False if not.</returns>
        bool ICommand.CanExecute(object parameter)
        {
            // A missing canExecute delegate means the command is always enabled.
            return canExecute == null || canExecute(parameter);
        }

        /// <summary>
        /// Occurs when changes occur that affect whether or not the command should execute.
        /// </summary>
        event EventHandler ICommand.CanExecuteChanged
        {
            // Forwarding to RequerySuggested lets WPF re-query CanExecute on input changes without
            // the command raising the event itself; that event holds handlers weakly, so bindings
            // must keep their own references.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Executes the implementation method.
        /// </summary>
        void ICommand.Execute(object parameter)
        {
            execute(parameter);
        }

        #endregion
    }
}
