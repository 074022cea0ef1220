/*
 * Shows an ELock7001 lock's firmware version, clock and voltage under load for a user-selected
 * port. GetInfoCommand runs OnGetInfo, which opens the lock, reads one info record, always closes
 * the lock and then copies the result into bindable string properties. IsBusy is set for the
 * duration of the request, and the command's can-execute check reads it.
 */
using Lock7001Api;
using LockConfigurator.Properties;
using LockConfigurator.ViewModels.Navigation;
using System;
using System.Windows;
using System.Windows.Input;

namespace LockConfigurator.ViewModels
{
    public class ELock7001LockInformationTab : BaseViewModel, INavigatable
    {
        /// <summary>
        /// Supplied by the constructor and opened and closed anew for each info request.
        /// </summary>
        private readonly ELock7001 _eLock;

        private bool _isBusy = false;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { _isBusy = value; OnPropertyChanged(nameof(IsBusy)); }
        }
        private string _selectedPort = null;
        public string SelectedPort
        {
            get { return _selectedPort; }
            set { _selectedPort = value; OnPropertyChanged(nameof(SelectedPort)); }
        }
        private string? _firmwareVersion;
        public string? FirmwareVersion
        {
            get { return _firmwareVersion; }
            set { _firmwareVersion = value; OnPropertyChanged(nameof(FirmwareVersion)); }
        }
        private string? _dateTime;
        public string? DateTime
        {
            get { return _dateTime; }
            set { _dateTime = value; OnPropertyChanged(nameof(DateTime)); }
        }

        private string? _voltageUnderLoad;
        public string? VoltageUnderLoad
        {
            get { return _voltageUnderLoad; }
            set { _voltageUnderLoad = value; OnPropertyChanged(nameof(VoltageUnderLoad)); }
        }

        private ICommand _getInfoCommand;
        public ICommand GetInfoCommand
        {
            get
            {
                // Created on first access and cached; it reports not executable while IsBusy is
                // true.
                return _getInfoCommand ?? (_getInfoCommand = new RelayCommand(
                    OnGetInfo,
                    (p) =>
                    {
                        return !this.IsBusy;
                    }
                    )
                    );
            }
        }
        public ELock7001LockInformationTab(ELock7001 eLock)
        {
            _eLock = eLock;
        }
        public void OnNavigatedFrom(object? parameter)
        {
        }
        public void OnNavigatedTo(object? parameter)
        {
        }
        void OnGetInfo(object? obj)
        {
            // With no port selected the request returns silently, without any message.
            if (string.IsNullOrEmpty(this._selectedPort)) return;
            if (this.IsBusy) return;
            ELock7001Info? info = null;
            this.IsBusy = true;
            try
            {
                // When Open returns false a connection-failure message is shown and info stays
                // null, so no fields change.
                if (this._eLock.Open(_selectedPort)) info = this._eLock.GetInfo();
                else MessageBox.Show(Resources.ExMsg_FailedLockConnection, Resources.ErrorWindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (ELock7001Exception ex)
            {
                // Only ELock7001Exception is caught; other exceptions still pass through the
                // finally block and propagate.
                MessageBox.Show(ex.Message, Resources.ErrorWindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Close runs whether Open succeeded, returned false or threw.
                this._eLock.Close();
                this.IsBusy = false;
            }
            // Runs after the finally block, so the display is updated only when info was read.
            if (info != null) OnELock7001Info(info.Value);
        }
        void OnELock7001Info(in ELock7001Info info)
        {
            FirmwareVersion=info.FirmwareVersion;
            DateTime=info.DateTime.ToString() ;
            // F2 keeps two decimals, e.g. 3.456 becomes "3.46".
            VoltageUnderLoad=info.VoltageUnder.ToString("F2");
        }
    }
}
