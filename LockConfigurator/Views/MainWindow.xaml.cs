using System.Windows;

namespace LockConfigurator.Views
{
    /// <summary>
    /// Главное окно: показывает текущую страницу навигации.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow(ViewModels.MainWindow viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
