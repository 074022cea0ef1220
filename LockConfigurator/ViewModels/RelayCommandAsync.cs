using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace LockConfigurator.ViewModels
{
    /// <summary>
    /// Реализация асинхронной команды RelayCommandAsync.
    /// </summary>
    internal sealed class RelayCommandAsync : AsyncCommandBase
    {
        /// <summary>
        /// Асинхронный 'релейный' метод.
        /// </summary>
        private readonly Func<object, CancellationToken, Task> _command;
        /// <summary>
        /// Метод определения возможности выполнения.
        /// </summary>
        private readonly Func<object, bool> _canExecute;
        /// <summary>
        /// Вспомогательный внутренний класс для отмены асинхронного метода.
        /// </summary>
        private readonly CancelAsyncCommand _cancelCommand;

        /// <summary>
        /// Команда для отмены исполнения этой команды, если исполнение уже запущено.
        /// </summary>
        public ICommand CancelCommand => _cancelCommand;

        /// <summary>
        /// Маркер отмены.
        /// </summary>
        public CancellationToken Token => _cancelCommand.Token;

        public RelayCommandAsync(Func<object, CancellationToken, Task> command, Func<object, bool> canExecute = default)
        {
            _command = command ?? throw new ArgumentNullException(nameof(command));
            _canExecute = canExecute;

            _cancelCommand = new CancelAsyncCommand();
        }

        public override bool CanExecute(object parameter)
        {
            return _canExecute?.Invoke(parameter) ?? true;
        }

        public override async Task ExecuteAsync(object parameter)
        {
            // The check is repeated here because ExecuteAsync can be called directly, bypassing
            // WPF's CanExecute check.
            if (!CanExecute(parameter))
                return;

            // Must run before the command delegate so the token it receives is a fresh,
            // uncancelled one.
            _cancelCommand.NotifyCommandStarting();
            IsExecuting = true;
            try
            {
                await _command(parameter, _cancelCommand.Token);
            }
            finally
            {                
                _cancelCommand.NotifyCommandFinished();
                IsExecuting = false;
            }
        }

        /// <summary>
        /// Внутренний класс, который предоставляет команду отмены.
        /// </summary>
        private sealed class CancelAsyncCommand : CommandBase
        {
            private CancellationTokenSource _cts = new CancellationTokenSource();
            private bool _commandExecuting;

            /// <summary>
            /// Маркер отмены.
            /// </summary>
            public CancellationToken Token => _cts?.Token ?? CancellationToken.None;

            /// <summary>
            /// Вызывается перед старом команды.
            /// </summary>
            public void NotifyCommandStarting()
            {
                _commandExecuting = true;

                // The source is replaced only after a cancel; an unused source is reused between
                // runs.
                if (!_cts.IsCancellationRequested)
                    return;

                // Once a CancellationTokenSource has been cancelled it stays cancelled, so the
                // next run needs a new one.
                _cts?.Dispose();
                _cts = new CancellationTokenSource();
                RaiseCanExecuteChanged();
            }

            /// <summary>
            /// Вызывается после  завершения команды.
            /// </summary>
            public void NotifyCommandFinished()
            {
                _commandExecuting = false;
                RaiseCanExecuteChanged();
            }

            public override bool CanExecute(object parameter)
            {
                // Cancelling is enabled only while a run is in progress and has not already been
                // cancelled.
                return _commandExecuting && _cts != null && !_cts.IsCancellationRequested;
            }

            /// <summary>
            /// Запускает отмену.
            /// </summary>
            /// <param name="parameter">Параметр – игнорируется.</param>
            public override void Execute(object parameter)
            {
                _cts?.Cancel();
                RaiseCanExecuteChanged();
            }
        }
    }
}
