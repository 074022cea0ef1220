using System.Threading.Tasks;
using System.Windows.Input;

namespace LockConfigurator.ViewModels
{
    /// <summary>
    /// Представляет команду, которая может выполняться асинхронно.
    /// </summary>
    interface IAsyncCommand : ICommand
    {
        /// <summary>
        /// Выполняет команду асинхронно.
        /// </summary>
        /// <param name="parameter">Параметр команды.</param>
        /// <returns>Задача, представляющая асинхронную операцию.</returns>
        Task ExecuteAsync(object parameter);
    }
}
