using System.Windows.Controls;

namespace LockConfigurator.Views
{
    /// <summary>
    /// Settings card fields; DataContext is ViewModels.ELock7019ConfigureLockTab.
    /// </summary>
    public partial class ELock7019ConfigureLockTabView : UserControl
    {
        public ELock7019ConfigureLockTabView()
        {
            InitializeComponent();
        }
    }
}
