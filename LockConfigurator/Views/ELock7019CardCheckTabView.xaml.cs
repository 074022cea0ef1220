using System.Windows.Controls;

namespace LockConfigurator.Views
{
    /// <summary>
    /// Contents of the card on the reader; DataContext is ViewModels.ELock7019CardCheckTab.
    /// </summary>
    public partial class ELock7019CardCheckTabView : UserControl
    {
        public ELock7019CardCheckTabView()
        {
            InitializeComponent();
        }
    }
}
