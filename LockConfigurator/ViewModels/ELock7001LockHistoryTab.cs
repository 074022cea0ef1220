/*
 * Lets the user read the lock's history over the selected port and save it to a file. A read opens
 * the shared lock connection and runs ReadHistory on a worker thread. It always closes the
 * connection afterwards, then converts the records into HistoryRecordVM rows for display. IsBusy
 * blocks a second read while one is running, and it also disables saving. Saving writes one
 * semicolon-separated line for each displayed row.
 */
using Lock7001Api;
using LockConfigurator.Models;
using LockConfigurator.ViewModels.Navigation;
using Microsoft.Win32;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;


namespace LockConfigurator.ViewModels
{
    /// <summary>
    /// Вкладка чтения истории работы замка.
    /// </summary>
    public class ELock7001LockHistoryTab : BaseViewModel, INavigatable
    {
        /// <summary>
        /// A single lock object is supplied by the caller. Each read opens it, and it is closed
        /// again in the finally block.
        /// </summary>
        private readonly ELock7001 _eLock;

        private bool _isBusy;
        private string _selectedPort;
        private ObservableCollection<HistoryRecordVM> history;
        private ICommand _readHistoryCommand;
        private ICommand _saveAsCommand;

        /// <summary>
        /// Флаг занятости.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>
        /// Выбранный порт.
        /// </summary>
        public string SelectedPort
        {
            get => _selectedPort;
            set
            {
                _selectedPort = value;
                OnPropertyChanged(nameof(SelectedPort));
            }
        }

        /// <summary>
        /// Коллекция записей о работе с замком.
        /// </summary>
        public ObservableCollection<HistoryRecordVM> History
        {
            get => history;
            private set
            {
                history = value;
                OnPropertyChanged(nameof(History));
            }
        }

        /// <summary>
        /// Команда чтения истории.
        /// </summary>
        public ICommand ReadHistoryCommand => _readHistoryCommand ?? (_readHistoryCommand = new RelayCommandAsync(OnReadHistory,
                p => { return !IsBusy; }));

        /// <summary>
        /// Команда сохранения коллекции записей в файл.
        /// </summary>
        public ICommand SaveAsCommand => _saveAsCommand ?? (_saveAsCommand = new RelayCommand(OnSaveAs,
            p => 
            {
                // Saving is allowed only when no read is running and at least one record is
                // loaded.
                return !IsBusy && History != null && History.Count > 0;
            }));

        public ELock7001LockHistoryTab(ELock7001 eLock)
        {
            _eLock = eLock;
        }

        public void OnNavigatedFrom(object parameter)
        {
        }

        public void OnNavigatedTo(object parameter)
        {
        }

        /// <summary>
        /// Обработчик чтения истории.
        /// </summary>
        private async Task OnReadHistory(object p, CancellationToken ct)
        {
            // With no port selected, the method returns without any message.
            if (string.IsNullOrEmpty(_selectedPort))
                return;

            // This second guard blocks overlapping reads even if the command is invoked while a
            // read is still running.
            if (IsBusy)
                return;

            this.IsBusy = true;
            try
            {
                if (_eLock.Open(_selectedPort))
                {
                    // The blocking device read runs on the thread pool. The await resumes on the
                    // captured context, so OnLockHistory updates History there.
                    var hist = await Task.Run(() => { return _eLock.ReadHistory(); });
                    // When Open returns false, an error box is shown, but the finally block still
                    // calls Close.
                    OnLockHistory(in hist);
                }
                else
                    MessageBox.Show(LockConfigurator.Properties.Resources.ExMsg_FailedLockConnection, LockConfigurator.Properties.Resources.ErrorWindowTitle, MessageBoxButton.OK,MessageBoxImage.Hand);
            }
            catch (ELock7001Exception ex)
            {
                // Only ELock7001Exception is caught here. Any other exception leaves the method
                // after the finally block has run.
                MessageBox.Show(ex.Message, LockConfigurator.Properties.Resources.ErrorWindowTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                // Runs on every path, including a failed Open or an exception, so the port is
                // released and IsBusy is reset.
                _eLock.Close();
                IsBusy = false;
            }
        }

        private void OnSaveAs(object obj)
        {
            // Both filter choices write the same semicolon-separated content. Only the file
            // extension differs.
            var sfd = new SaveFileDialog { Filter = "CSV файл (*.csv)|*.csv|Текстовый файл (*.txt)|*.txt" };
            if(sfd.ShowDialog()==true)
            {
                try
                {
                    // The StreamWriter overwrites any existing file at the chosen path.
                    using (StreamWriter sw = new StreamWriter(sfd.FileName))
                    {
                        foreach (HistoryRecordVM hrec in History)
                        {
                            // Each row produces a line such as "<state text>;<local time>;<UID
                            // text>". No header line is written.
                            sw.WriteLine(hrec.State + ";" + hrec.Time + ";" + hrec.CardUid);
                        }
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    MessageBox.Show(ex.Message, LockConfigurator.Properties.Resources.ErrorWindowTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        private void OnLockHistory(in List<LockHistory> hist)
        {
            // When nothing is read, only the message is shown and History is left as it was, so
            // earlier rows stay visible.
            if (hist == null || 0 >= hist.Count)
            {
                MessageBox.Show(LockConfigurator.Properties.Resources.Message_NoHistRecords,
                    string.Empty, MessageBoxButton.OK,MessageBoxImage.Information);
                return;
            }

            // A new collection is assigned first, which raises PropertyChanged once. Each later
            // Add then raises a collection change.
            History = new ObservableCollection<HistoryRecordVM>();
            foreach (var r in hist)
            {
                History.Add(new HistoryRecordVM(r));
            }

            // The same resource string is used for both the message text and the caption.
            MessageBox.Show(LockConfigurator.Properties.Resources.WindowTitle_Success, 
                LockConfigurator.Properties.Resources.WindowTitle_Success, 
                MessageBoxButton.OK,MessageBoxImage.Information);
        }

        /// <summary>
        /// Converts a LockHistory into display strings once, at construction. These values do not
        /// track later changes.
        /// </summary>
        public class HistoryRecordVM
        {
            public string State { get; }
            public string Time { get; }
            public string CardUid { get; }

            public HistoryRecordVM(LockHistory r) : this(r.State, r.TimeUtsSecs, r.CardUid)
            {

            }
            public HistoryRecordVM(LockHistory.States s,long timeUtsSec, in byte[] cardUid)
            {
                var StateToStr = new Func<LockHistory.States, string>((LockHistory.States state) =>
                {
                    switch (state)
                    {
                        case LockHistory.States.OpenByUser:
                            return LockConfigurator.Properties.Resources.LockHistoryState_OpenByUser;
                        case LockHistory.States.CloseByUser:
                            return LockConfigurator.Properties.Resources.LockHistoryState_CloseByUser;
                        case LockHistory.States.OpenByMaster:
                            return LockConfigurator.Properties.Resources.LockHistoryState_OpenByMaster;
                        case LockHistory.States.CloseByMaster:
                            return LockConfigurator.Properties.Resources.LockHistoryState_CloseByMaster;
                        default:
                            // A state outside the four known values shows as an empty string.
                            return string.Empty;
                    }
                });

                this.State = StateToStr(s);
                // The Unix time is shown as local time, formatted with the current culture.
                var dt = System.DateTimeOffset.FromUnixTimeSeconds(timeUtsSec).LocalDateTime;
                Time = dt.ToString();
                CardUid = Util.Converters.ByteArrayToString(cardUid);
            }
        }
    }
}
