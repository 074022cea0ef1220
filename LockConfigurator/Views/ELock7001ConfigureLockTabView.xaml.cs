using System.Windows.Controls;

namespace LockConfigurator.Views
{
    /// <summary>
    /// Lock configuration fields; DataContext is ViewModels.ELock7001ConfigureLockTab.
    /// </summary>
    public partial class ELock7001ConfigureLockTabView : UserControl
    {
        public ELock7001ConfigureLockTabView()
        {
            InitializeComponent();
        }
    }
}
