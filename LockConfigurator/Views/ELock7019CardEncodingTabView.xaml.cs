using System.Windows.Controls;

namespace LockConfigurator.Views
{
    /// <summary>
    /// Client, admin, time and history card writing; DataContext is ViewModels.ELock7019CardEncodingTab.
    /// </summary>
    public partial class ELock7019CardEncodingTabView : UserControl
    {
        public ELock7019CardEncodingTabView()
        {
            InitializeComponent();
        }
    }
}
