using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Obrotro.MetaInstaller.UI.Common.Commands
{
    /// <summary>
    /// Command that hands its parameter to a delegate; WPF asks <see cref="CanExecute"/> again whenever
    /// <see cref="CommandManager.RequerySuggested"/> fires (e.g. after <see cref="CommandManager.InvalidateRequerySuggested"/>).
    /// </summary>
    public class SimpleParameterCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public SimpleParameterCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public SimpleParameterCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        /// <summary>
        /// Makes WPF ask every command's <see cref="CanExecute"/> again; where WPF is absent (no PresentationCore)
        /// there is nothing to ask.
        /// </summary>
        public static void InvalidateRequerySuggested()
        {
            try
            {
                InvalidateWpfCommands();
            }
            catch (Exception ex) when (ex is FileNotFoundException || ex is FileLoadException || ex is TypeLoadException)
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InvalidateWpfCommands()
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
