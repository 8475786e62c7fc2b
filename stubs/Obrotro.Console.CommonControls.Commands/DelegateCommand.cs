// Stand-in for the maker's Obrotro.Console.CommonControls library (Console Common Controls): command backed by delegates.
using System;
using System.Windows.Input;

namespace Obrotro.Console.CommonControls.Commands
{
    /// <summary>
    /// Command that hands its parameter to a delegate; <see cref="Update"/> makes bound controls ask <see cref="CanExecute"/> again.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public DelegateCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public DelegateCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            this._execute = execute;
            this._canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return this._canExecute == null || this._canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            this._execute(parameter);
        }

        /// <summary>
        /// Reports that the result of <see cref="CanExecute"/> may have changed.
        /// </summary>
        public void Update()
        {
            var canExecuteChanged = this.CanExecuteChanged;
            if (canExecuteChanged != null)
            {
                canExecuteChanged(this, EventArgs.Empty);
            }
        }
    }
}
