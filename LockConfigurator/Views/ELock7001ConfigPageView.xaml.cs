using System.Windows.Controls;

namespace LockConfigurator.Views
{
    /// <summary>
    /// Port choice and tabs of the ELock7001 page; DataContext is ViewModels.ELock7001ConfigPage.
    /// </summary>
    public partial class ELock7001ConfigPageView : UserControl
    {
        public ELock7001ConfigPageView()
        {
            InitializeComponent();
        }
    }
}
