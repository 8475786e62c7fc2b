// Stand-in for the maker's Obrotro.Console.CommonControls library (Console Common Controls): always-enabled command.
using System;
using System.Windows.Input;

namespace Obrotro.Console.CommonControls.Commands
{
    /// <summary>
    /// Command that is always enabled and runs an action without parameter.
    /// </summary>
    public class SimpleCommand : ICommand
    {
        private readonly Action _execute;

        public SimpleCommand(Action execute)
        {
            this._execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            this._execute();
        }
    }
}
