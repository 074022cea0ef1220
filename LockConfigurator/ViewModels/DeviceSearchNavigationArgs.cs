/*
 * Carries the callback that DeviceSearchPage invokes once its search timer expires without being
 * stopped.
 */
using System;

namespace LockConfigurator.ViewModels
{
    public class DeviceSearchNavigationArgs
    {
        public Action OnSearchTimeout { get; set; }

        public DeviceSearchNavigationArgs(Action onSearchTimeout)
        {
            OnSearchTimeout = onSearchTimeout;
        }
    }
}
