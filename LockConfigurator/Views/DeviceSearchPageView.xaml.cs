using System.Windows.Controls;

namespace LockConfigurator.Views
{
    /// <summary>
    /// Shown while waiting for a device; DataContext is ViewModels.DeviceSearchPage.
    /// </summary>
    public partial class DeviceSearchPageView : UserControl
    {
        public DeviceSearchPageView()
        {
            InitializeComponent();
        }
    }
}
