/*
 * Hosts the three E-LOCK7001 tabs, which it resolves from the service provider, and keeps them in
 * step. Choosing a port copies it into every tab. Switching tabs calls OnNavigatedFrom on the old
 * tab's content and then OnNavigatedTo on the new one. Whenever any tab raises IsBusy, IsEnabled
 * is recomputed from all three. The port list is refilled from SerialPort.GetPortNames on
 * navigation and on demand through GetPortComands.
 */
using LockConfigurator.ViewModels.Navigation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;


namespace LockConfigurator.ViewModels
{
    public class ELock7001ConfigPage : BaseViewModel, INavigatable
    {

        #region Private Fields
        private readonly ILogger<ELock7001ConfigPage> _logger;
        private readonly IServiceProvider _serviceProvider;

        private TabViewModel _currentTab;
        private string _selectedPort;
        private string[] _ports;
        private bool _isEnabled = true;
        private ICommand _getPortCommands;
        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// Список доступных в системе последовательных портов
        /// </summary>
        public string[] Ports
        {
            get => _ports;
            private set
            {
                _ports = value;
                OnPropertyChanged(nameof(Ports));
            }
        }
        /// <summary>
        /// Выбранный для работы последовательный порт к которому подключен контроллер E-LOCK7001
        /// </summary>
        public string SelectedPort
        {
            get => _selectedPort;
            set
            {
                _selectedPort = value;
                OnPropertyChanged(nameof(SelectedPort));
                // The tabs are set in the constructor, so they exist before any binding can write
                // SelectedPort; every tab receives the same string, null included.
                LockInformationContext.SelectedPort = _selectedPort;
                ConfigureLockContext.SelectedPort = _selectedPort;
                LockHistoryContext.SelectedPort = _selectedPort;
            }
        }
        /// <summary>
        /// Актив/пассив контролов главного окна
        /// </summary>
        public bool IsEnabled
        {
            get => _isEnabled;
            private set
            {
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }
        public TabViewModel CurrentTab
        {
            get => _currentTab;
            set
            {
                (_currentTab?.Content as INavigatable)?.OnNavigatedFrom(null);
                _currentTab = value;
                (_currentTab?.Content as INavigatable)?.OnNavigatedTo(null);
                OnPropertyChanged(nameof(CurrentTab));
            }
        }
        public ELock7001LockInformationTab LockInformationContext { get; }
        public ELock7001ConfigureLockTab ConfigureLockContext { get; }
        public ELock7001LockHistoryTab LockHistoryContext { get; }

        public ObservableCollection<TabViewModel> Tabs { get; set; }

        /// <summary>
        /// Created once, on first read; each run replaces Ports with a fresh array, so a port
        /// plugged in later appears only after this command or a new navigation.
        /// </summary>
        public ICommand GetPortComands =>
            _getPortCommands ??=
            new RelayCommand((p) =>
            {
                Ports = SerialPort.GetPortNames();
            });
        #endregion Public Properties

        #region Construct & Destruct
        public ELock7001ConfigPage(IServiceProvider serviceProvider, ILogger<ELock7001ConfigPage> logger)
        {
            _logger = logger;
            _serviceProvider = serviceProvider;

            LockInformationContext = _serviceProvider.GetRequiredService<ELock7001LockInformationTab>();
            ConfigureLockContext = _serviceProvider.GetRequiredService<ELock7001ConfigureLockTab>();
            LockHistoryContext = _serviceProvider.GetRequiredService<ELock7001LockHistoryTab>();
            // Hooked up before the tabs list is built, so the busy handler is in place before
            // CurrentTab first navigates a tab.
            InitConnections();


            Tabs = new()
            {
                new TabViewModel(){Header= Properties.Resources.TabHdr_ELock7001_LockInfo, Content = LockInformationContext },
                new TabViewModel(){Header = Properties.Resources.TabHdr_ELock7001_LockConf, Content = ConfigureLockContext },
                new TabViewModel(){Header = Properties.Resources.TabHdr_ELock7001_LockHistory, Content = LockHistoryContext },
            };
            // Goes through the setter, so the information tab gets OnNavigatedTo here; _currentTab
            // is still null, so no OnNavigatedFrom is sent.
            CurrentTab = Tabs[0];
        }
        #endregion Construct & Destruct

        #region Public Methods
        public void OnNavigatedTo(object parameter)
        {
            _logger.LogDebug(GetType().Name + " was open");

            Ports = SerialPort.GetPortNames();
            // The pattern is not anchored, so "COM3" and "xCOM12y" both pass. A null or non-string
            // parameter, or "/dev/ttyS0", leaves SelectedPort unchanged. The port is not checked
            // against Ports.
            if (parameter is string sp &&
                Regex.IsMatch(sp, "COM\\d+"))
            {
                SelectedPort = sp;
            }
        }

        public void OnNavigatedFrom(object parameter)
        {
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// The tabs share one ELock7001, whose Open closes the port in use, so the page is disabled
        /// while any of them talks to the lock.
        /// </summary>
        private void InitConnections()
        {
            PropertyChangedEventHandler onBusyChanged = (s, e) =>
            {
                // The name is compared as the string "IsBusy", so one check serves all three tab
                // types.
                if (e.PropertyName == nameof(ELock7001ConfigureLockTab.IsBusy))
                {
                    // Recomputed from all three flags, so one tab finishing does not re-enable the
                    // page while another is still busy. For example, with the information and
                    // configure tabs both busy, the information tab turning idle leaves IsEnabled
                    // false.
                    IsEnabled = !(LockInformationContext.IsBusy || ConfigureLockContext.IsBusy || LockHistoryContext.IsBusy);
                }
            };
            LockInformationContext.PropertyChanged += onBusyChanged;
            ConfigureLockContext.PropertyChanged += onBusyChanged;
            LockHistoryContext.PropertyChanged += onBusyChanged;
        }
        #endregion Private Methods

    }
}
