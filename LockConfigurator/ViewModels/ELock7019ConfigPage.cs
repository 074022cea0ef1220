/*
 * Builds one page from four tab view models taken from the service provider, links them through
 * property-change handlers, lists them as tabs and selects the lock configuration tab. Tab
 * switches pass leave and enter calls to tab contents that implement INavigatable, while leaving
 * the page passes leave to the current tab only. IsEnabled follows the most recent IsBusy change
 * of the history or encoding tab.
 */
using System;
using System.Collections.ObjectModel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using LockConfigurator.Properties;
using LockConfigurator.ViewModels.Navigation;

namespace LockConfigurator.ViewModels
{
    /// <summary>
    /// Hosts the four ELock7019 tabs and keeps them in step: the access key set on the configure
    /// tab feeds the history tab, and a busy history or encoding tab disables the whole page.
    /// </summary>
    public class ELock7019ConfigPage : BaseViewModel, INavigatable
    {
        // Private.
        private readonly ILogger<ELock7019ConfigPage> _logger;
        private readonly IServiceProvider             _serviceProvider;
        private TabViewModel _currentTab;
        /// <summary>
        /// Starts true so the page is usable before any tab reports busy.
        /// </summary>
        private bool _isEnabled = true;
        //
        //Public:
        //
        public bool IsEnabled
        {
            get => _isEnabled;
            // Only the busy handlers in InitConnections set it, and every set raises a change,
            // even when the value is the same.
            private set
            {
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }
        /// <summary>
        /// Setting a tab sends OnNavigatedFrom to the old tab before OnNavigatedTo reaches the new
        /// one, so tabs see leave and enter in that order; null on either side is skipped.
        /// </summary>
        public TabViewModel CurrentTab
        {
            get => _currentTab;
            set
            {
                (_currentTab?.Content as INavigatable)?.OnNavigatedFrom(null);
                // The field changes between the two calls, which is what sends leave to the old
                // tab and enter to the new one.
                _currentTab = value;
                (_currentTab?.Content as INavigatable)?.OnNavigatedTo(null);
                OnPropertyChanged(nameof(CurrentTab));
            }
        }
        public ELock7019CardCheckTab     CardCheckContext    { get; }
        public ELock7019CardEncodingTab  EncodingContext     { get; }
        public ELock7019ConfigureLockTab ConfigureLockContext{ get; }
        public ELock7019HistoryTab       HistoryContext      { get; }
        /// <summary>
        /// Order matters: the constructor starts on index 2, the lock configuration tab.
        /// </summary>
        public ObservableCollection<TabViewModel> Tabs { get; set; }
        //
        // Constructor:
        //
        public ELock7019ConfigPage(IServiceProvider serviceProvider, ILogger<ELock7019ConfigPage> logger)
        {
            _logger          = logger;
            _serviceProvider = serviceProvider;
            //--
            CardCheckContext     = _serviceProvider.GetRequiredService<ELock7019CardCheckTab>();
            EncodingContext      = _serviceProvider.GetRequiredService<ELock7019CardEncodingTab>();
            ConfigureLockContext = _serviceProvider.GetRequiredService<ELock7019ConfigureLockTab>();
            // GetRequiredService throws if any of the four tabs is not registered, so the page
            // cannot be built without all of them.
            HistoryContext       = _serviceProvider.GetRequiredService<ELock7019HistoryTab>();
            //--
            InitConnections();
            // The handlers are wired before the list is built and the start tab is set, so an
            // AccessKey or IsBusy change raised on entering that tab is already passed on.
            Tabs = new ObservableCollection<TabViewModel>()
            {
                new TabViewModel() {Header = Resources.PkTabHdr_CheckCard, Content = CardCheckContext},
                new TabViewModel() {Header = Resources.PkTabHdr_EncCard,   Content = EncodingContext},
                new TabViewModel() {Header = Resources.PkTabHdr_LockConf,  Content = ConfigureLockContext},
                new TabViewModel() {Header = Resources.PkTabHdr_History,   Content = HistoryContext}
            };
            //--
            CurrentTab = Tabs[2];
        }
        //
        // Implements INavigatable:
        //
        public void OnNavigatedTo(object parameter)
        {
            // Coming back to the page only logs; the current tab does not get OnNavigatedTo here.
            _logger.LogDebug(GetType().Name + " was open");
        }
        public void OnNavigatedFrom(object parameter)
        {
            // The current tab's card detection stops with the page.
            (_currentTab?.Content as INavigatable)?.OnNavigatedFrom(null);
        }
        //
        // Private:
        //
        private void InitConnections()
        {
            //--
            ConfigureLockContext.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(ELock7019ConfigureLockTab.AccessKey))
                {
                    // The key is copied on each AccessKey change, so the history tab holds the key
                    // last set on the configure tab.
                    HistoryContext.AccessKey = ConfigureLockContext.AccessKey;
                }
            };
            //--
            HistoryContext.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(ELock7019HistoryTab.IsBusy))
                {
                    // For example, history IsBusy true sets IsEnabled false, and false sets it
                    // back to true.
                    IsEnabled = !HistoryContext.IsBusy;
                }
            };
            //--
            EncodingContext.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(ELock7019CardEncodingTab.IsBusy))
                {
                    // This handler and the history one write the same property, so whichever tab
                    // reported IsBusy last decides it.
                    IsEnabled = !EncodingContext.IsBusy;
                }
            };
        }
    }
}
