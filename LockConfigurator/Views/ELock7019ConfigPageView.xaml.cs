using System.Windows.Controls;

namespace LockConfigurator.Views
{
    /// <summary>
    /// Tabs of the ELock7019 page; DataContext is ViewModels.ELock7019ConfigPage.
    /// </summary>
    public partial class ELock7019ConfigPageView : UserControl
    {
        public ELock7019ConfigPageView()
        {
            InitializeComponent();
        }
    }
}
