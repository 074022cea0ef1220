/*
 * Routes the synchronous Execute to the subclass's ExecuteAsync and leaves CanExecute for each
 * subclass to define.
 */
using System.Threading.Tasks;

namespace LockConfigurator.ViewModels
{
    internal abstract class AsyncCommandBase : CommandBase, IAsyncCommand
    {
        public abstract Task ExecuteAsync(object parameter);
        public abstract override bool CanExecute(object parameter);

        public async override void Execute(object parameter) =>
            await ExecuteAsync(parameter);
    }
}
