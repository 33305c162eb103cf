using System;
using Galvalia.Common;

namespace Galvalia
{
    /// <summary>
    /// Command built by the view models as new Command(handler, true): a RelayCommand that runs the
    /// handler with the command parameter and whose CanExecute answers the flag given at construction.
    /// </summary>
    public class Command : RelayCommand
    {
        public Command(Action<object> execute, bool canExecute) : base(execute, parameter => canExecute)
        {
        }
    }
}
