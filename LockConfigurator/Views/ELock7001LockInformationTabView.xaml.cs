using System.Windows.Controls;

namespace LockConfigurator.Views
{
    /// <summary>
    /// Lock information; DataContext is ViewModels.ELock7001LockInformationTab.
    /// </summary>
    public partial class ELock7001LockInformationTabView : UserControl
    {
        public ELock7001LockInformationTabView()
        {
            InitializeComponent();
        }
    }
}
