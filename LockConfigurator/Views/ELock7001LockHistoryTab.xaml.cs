/*
 * Code-behind for a WPF user control whose only logic is loading its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace LockConfigurator.Views
{
    /// <summary>
    /// Логика взаимодействия для ELock7001LockHistoryTab.xaml
    /// </summary>
    public partial class ELock7001LockHistoryTab : UserControl
    {
        public ELock7001LockHistoryTab()
        {
            // Builds the controls declared in the XAML; named elements stay null until this call
            // runs.
            InitializeComponent();
        }
    }
}
