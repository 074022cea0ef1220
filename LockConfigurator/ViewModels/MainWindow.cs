/*
 * Drives the application's page flow from lock choice to configuration. Picking a lock sets
 * _deviceType, points the watcher at that device's id and looks for one already connected. A found
 * device, or a later arrival event, opens the matching configuration page, but only while the lock
 * select or device search page is showing. For ELock7019 the reader must open first; if none is
 * found, the device search page runs until its timeout returns to lock selection, and removing the
 * reader from its configuration page goes back to the search.
 */
using System;
using System.Windows;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using LockConfigurator.ViewModels.Navigation;
using LockConfigurator.Models;
using LockConfigurator.Properties;
using LockConfigurator.Common;
using ReaderDetector;
using Serilog;
using TorveRel;

namespace LockConfigurator.ViewModels
{
    public class MainWindow : BaseViewModel
    {
        private enum DeviceTypes
        {
            None,
            ELock7019,
            ELock7001
        }
        //
        // Private.
        private const string ReaderHidIdStr = @"USB\VID_0483&PID_5750";
        private const string ELock7001IdStr = @"USB\VID_0483&PID_5740";
        //--
        private readonly ReaderDetector.Watcher         _watcher;
        private readonly TorveRel.Reader             _reader;
        private readonly LockSelectionNavigationArgs    _lockSelectionNavigationArgs;
        private readonly DeviceSearchNavigationArgs     _deviceSearchNavigationArgs;
        private readonly IServiceProvider               _serviceProvider;
        //--
        private DeviceTypes _deviceType;
        //
        // Public:
        //
        public string Title
        {
            // Composed on each read from the product name, the short version label and the
            // assembly version.
            get => AssemblyHelper.Product + ", " + Resources.VerShortText + " " + AssemblyHelper.Version; 
        }
        public INavigationService Navigation { get; }
        //
        // Constructor:
        //
        public MainWindow(ReaderDetector.Watcher     watcher,
                          TorveRel.Reader         reader,
                          IServiceProvider           serviceProvider,
                          INavigationService         navigation)
        {
            _watcher     = watcher;
            // Watcher events carry the port name; the handlers decide whether it matters for the
            // current page. They arrive on WMI's threads and are posted to the UI thread that builds
            // this view model, so the pages they navigate to, and their timers, belong to it.
            var uiContext = SynchronizationContext.Current;
            _watcher.DeviceArrivedEvent += (s, e) =>
            {
                uiContext.Post(_ => OnDeviceArrived(e.PortName), null);
            };
            _watcher.DeviceRemovedEvent += (s, e) =>
            {
                uiContext.Post(_ => OnDeviceRemoved(e.PortName), null);
            };
            //--
            _reader = reader;
            //--
            _lockSelectionNavigationArgs = new LockSelectionNavigationArgs(OnELock7019Selected, OnELock7001Selected);
            //--
            _deviceSearchNavigationArgs = new DeviceSearchNavigationArgs(OnSearchDeviceTimeout);
            //--
            _serviceProvider = serviceProvider;
            //--
            Navigation = navigation;
            // The first page is shown before watching starts, so an arrival event already finds a
            // current view; with _deviceType still None it changes nothing.
            NavigateToLockSelectPage();
            //--
            _watcher.StartWatch();
        }
        //
        // Private:
        //
        private void NavigateToLockSelectPage()
        {
            Navigation.NavigateTo<LockSelectPage>(_lockSelectionNavigationArgs);
        }
        private void NavigateToDeviceSearchPage()
        {
            Navigation.NavigateTo<DeviceSearchPage>(_deviceSearchNavigationArgs);
        }
        private void NavigateToPKConfigPage()
        {
            Navigation.NavigateTo<ELock7019ConfigPage>(null);
        }
        /// <summary>
        /// portName defaults to null for the case where no ELock7001 lock is connected yet.
        /// </summary>
        private void NavigateToELock7001ConfigPage(string portName = null)
        {
            Navigation.NavigateTo<ELock7001ConfigPage>(portName);
        }
        //--
        private void OnELock7019Selected()
        {
            _deviceType = DeviceTypes.ELock7019;
            //--
            _watcher.DeviceId = ReaderHidIdStr;
            // Looks for an already connected reader and, when none is found, shows the device
            // search page with its timeout.
            OnDeviceSelected();
        }
        private void OnELock7001Selected()
        {
            _deviceType = DeviceTypes.ELock7001;
            //--
            _watcher.DeviceId = ELock7001IdStr;
            // A lock already plugged in opens the ELock7001 page on its port; else the page opens at
            // once without a port name, unlike the ELock7019 path which waits for its reader.
            if (!SearchDeviceHere())
            {
                NavigateToELock7001ConfigPage();
            }
        }
        private void OnSearchDeviceTimeout()
        {
            // Clearing the type makes later arrival events do nothing until the user picks a lock
            // again.
            _deviceType = DeviceTypes.None;
            NavigateToLockSelectPage();
        }
        //--
        private void OnDeviceSelected()
        {
            if (!SearchDeviceHere())
            {
                NavigateToDeviceSearchPage();
            }
        }
        private bool SearchDeviceHere()
        {
            // The watcher returns the port of a matching connected device, and null or empty means
            // none; a found port goes through the same handling as an arrival event.
            var portName = _watcher?.SearchDevice();
            if (!string.IsNullOrEmpty(portName))
            {
                OnDeviceArrived(portName);
                return true;
            }
            return false;
        }
        private void OnDeviceArrived(string portName)
        {
            // Pages are matched by reference against the instances the service provider resolves,
            // so any other view, such as an open configuration page, makes arrivals do nothing.
            var isLockSelectPage   = ReferenceEquals(Navigation.CurrentView, _serviceProvider.GetRequiredService<LockSelectPage>());
            var isDeviceSearchPage = ReferenceEquals(Navigation.CurrentView, _serviceProvider.GetRequiredService<DeviceSearchPage>());
            if (!isLockSelectPage && !isDeviceSearchPage)
            {
                return;
            }
            //--
            if (_deviceType == DeviceTypes.ELock7019)
            {
                // The ELock7019 path ignores the port name and uses the reader instead.
                OnEntercamReaderArrived();
            }
            else if (_deviceType == DeviceTypes.ELock7001)
            {
                OnELock7001Arrived(portName);
            }
        }
        private void OnDeviceRemoved(string portName)
        {
            var bRet = false;
            //--
            if (Navigation.CurrentView is ELock7019ConfigPage)
            {
                // A removal is checked only on the ELock7019 configuration page; on any other page
                // it is ignored.
                bRet = OnEntercamReaderRemoved();
            }
            //--
            if (bRet)
            {
                NavigateToDeviceSearchPage();
            }
        }

        private void OnEntercamReaderArrived()
        {
            var bSuccess = false;
            try
            {
                System.Threading.Thread.Sleep(10);
                //
                bSuccess = _reader.Open();
            }
            catch (TorveRel.ReaderException e)
            {
                // An already attached reader counts as opened, so navigation still happens; any
                // other reader error leaves the current page.
                bSuccess = e.Error == TorveRel.ReaderErrors.AllreadyAttached;
            }
            if (bSuccess)
            {
                NavigateToPKConfigPage();
            }
        }
        private void OnELock7001Arrived(string portName)
        {
            NavigateToELock7001ConfigPage(portName);
        }
        private bool OnEntercamReaderRemoved()
        {
            var bSuccess = false;
            try
            {
                // Trying to open the reader tells whether it is still present when a removal event
                // arrives for any port.
                bSuccess = _reader.Open();
            }
            catch (TorveRel.ReaderException e)
            {
                bSuccess = e.Error == TorveRel.ReaderErrors.AllreadyAttached;
            }
            if (bSuccess == false)
            {
                // When the reader can neither be opened nor is already attached, it is closed and
                // true is returned, so the caller shows the device search page.
                _reader.Close();
            }
            return !bSuccess;
        }
    }
}
