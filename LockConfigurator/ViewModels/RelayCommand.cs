/*
 * Wraps a delegate as an ICommand; its CanExecute is re-queried through CommandBase's
 * CommandManager hook.
 */
using System;

namespace LockConfigurator.ViewModels
{
    /// <summary>
    /// Command that runs an action; without a predicate it can always execute.
    /// </summary>
    internal sealed class RelayCommand : CommandBase
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            // A null action is rejected here, so Execute can call it without a check.
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public override bool CanExecute(object parameter)
        {
            return _canExecute?.Invoke(parameter) ?? true;
        }

        public override void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
