using System;
using System.Windows.Input;

namespace LockConfigurator.ViewModels
{
    /// <summary>
    /// Base of the commands: WPF re-queries CanExecute on its RequerySuggested signal, which
    /// RaiseCanExecuteChanged also raises.
    /// </summary>
    internal abstract class CommandBase : ICommand
    {
        private bool _isExecuting;

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <summary>
        /// Set by subclasses while a run is in progress.
        /// </summary>
        public bool IsExecuting
        {
            get => _isExecuting;
            protected set
            {
                _isExecuting = value;
                RaiseCanExecuteChanged();
            }
        }

        public abstract bool CanExecute(object parameter);
        public abstract void Execute(object parameter);

        public void RaiseCanExecuteChanged()
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
