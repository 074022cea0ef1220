namespace LockConfigurator.ViewModels.Navigation
{
    /// <summary>
    /// Интерфейс сервиса навигации.
    /// </summary>
    public interface INavigationService
    {
        /// <summary>
        /// Текущее представление
        /// </summary>
        public object? CurrentView { get; }

        /// <summary>
        /// Переходит к представлению, указанному типом <typeparamref name="TViewModel"/>.
        /// </summary>
        /// <param name="param"></param>
        void NavigateTo<TViewModel>(object? param = null)
              where TViewModel : class;
    }
}
