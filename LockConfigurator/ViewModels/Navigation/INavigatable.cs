namespace LockConfigurator.ViewModels.Navigation
{
    /// <summary>
    /// Интерфейс для объектов, поддерживающих навигацию.
    /// </summary>
    public interface INavigatable
    {
        /// <summary>
        /// Вызывается при переходе к данному объекту.
        /// </summary>
        /// <param name="parameter">Параметр навигации.</param>
        void OnNavigatedTo(object parameter);

        /// <summary>
        /// Вызывается при уходе из данного объекта.
        /// </summary>
        /// <param name="parameter">Параметр навигации.</param>
        void OnNavigatedFrom(object parameter);
    }
}
