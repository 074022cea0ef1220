/*
 * Runs a device search that gives up after five seconds. Navigating here with
 * DeviceSearchNavigationArgs stores the caller's callback and starts a dispatcher timer. Leaving
 * the page stops the timer, and the first tick stops it and invokes the callback.
 */
using System;
using System.Windows.Threading;
using Microsoft.Extensions.Logging;
using LockConfigurator.ViewModels.Navigation;

namespace LockConfigurator.ViewModels
{
    public class DeviceSearchPage : BaseViewModel, INavigatable
    {
        // Private.
        private readonly    ILogger<DeviceSearchPage>   _logger;
        private             Action                      _searchTimeout;
        private readonly    DispatcherTimer             _searchTimer;
        //
        // Constructor:
        //
        public DeviceSearchPage(ILogger<DeviceSearchPage> logger)
        {
            _logger = logger;
            //--
            _searchTimer = new DispatcherTimer();
            _searchTimer.Interval = TimeSpan.FromSeconds(5);
            _searchTimer.Tick += OnSearchTimeout;
        }
        //
        // Implements INavigatable:
        //
        public void OnNavigatedTo(object parameter)
        {
            var searchParams = parameter as DeviceSearchNavigationArgs;
            //--
            if (searchParams == null)
            {
                // Any other parameter leaves the timer stopped and keeps whatever callback an
                // earlier navigation stored.
                return;
            }
            //--
            _logger.LogDebug(GetType().Name + " was open");
            //--
            _searchTimeout = searchParams.OnSearchTimeout;
            _searchTimer.Start();
        }
        public void OnNavigatedFrom(object parameter)
        {
            _searchTimer.Stop();
        }
        //
        // Private:
        //
        //--
        private void OnSearchTimeout(object sender, EventArgs e)
        {
            // Stopping first makes the callback fire once per navigation, and MainWindow's
            // callback then returns to the lock select page.
            _searchTimer.Stop();
            _searchTimeout?.Invoke();
        }
    }
}
