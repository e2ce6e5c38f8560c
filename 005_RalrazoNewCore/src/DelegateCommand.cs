/*
 * Adapts an action and an optional predicate to ICommand for binding. CanExecute answers true
 * whenever no predicate was supplied, and Execute passes the parameter straight to the stored
 * action.
 */
using System;
using System.Windows.Input;

namespace Ralrazo.NewCore
{
    /// <summary>
    /// A command that runs the actions it was made with.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Func<object, bool> canExecute;

        public DelegateCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return this.canExecute == null || this.canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            this.execute(parameter);
        }
    }
}
