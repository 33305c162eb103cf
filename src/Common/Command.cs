using System;
using System.Windows.Input;

namespace Galvalia
{
    /// <summary>
    /// Command built by the view models as new Command(handler, true): runs the handler with the
    /// command parameter; the flag given at construction is what CanExecute answers.
    /// </summary>
    public class Command : ICommand
    {
        private readonly Action<object> execute;
        private readonly bool canExecute;

        public Command(Action<object> execute, bool canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute;
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
