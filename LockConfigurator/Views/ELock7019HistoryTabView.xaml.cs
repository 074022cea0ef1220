using System.Windows.Controls;

namespace LockConfigurator.Views
{
    /// <summary>
    /// Lock and card history read from the lock; DataContext is ViewModels.ELock7019HistoryTab.
    /// </summary>
    public partial class ELock7019HistoryTabView : UserControl
    {
        public ELock7019HistoryTabView()
        {
            InitializeComponent();
        }
    }
}
