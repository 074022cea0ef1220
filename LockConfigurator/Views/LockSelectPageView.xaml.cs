using System.Windows.Controls;

namespace LockConfigurator.Views
{
    /// <summary>
    /// Lock model choice; DataContext is ViewModels.LockSelectPage.
    /// </summary>
    public partial class LockSelectPageView : UserControl
    {
        public LockSelectPageView()
        {
            InitializeComponent();
        }
    }
}
