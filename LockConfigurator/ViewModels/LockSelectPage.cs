/*
 * Lets the user pick a lock model. Each of the two commands logs the choice and invokes the
 * matching callback supplied by the last navigation with LockSelectionNavigationArgs, which
 * MainWindow uses to start looking for that device.
 */
using System;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using LockConfigurator.ViewModels.Navigation;

namespace LockConfigurator.ViewModels
{
    public class LockSelectPage : BaseViewModel, INavigatable
    {
        // Private.
        private readonly    ILogger<LockSelectPage>     _logger;
        private ICommand _selectELock7019Command;
        private ICommand _selectELock7001Command;
        private Action      _eLock7019Selected;
        private Action      _elock7001Selected;
        //
        // Public:
        //
        public ICommand SelectELock7019Command
        {
            get 
            {
                if (_selectELock7019Command == null)
                {
                    // Built once on first access; the lambda reads the callback field when it
                    // executes, so it uses whichever callback the latest navigation stored.
                    _selectELock7019Command = new RelayCommand(p =>
                    {
                        _logger.LogDebug("ELock7019 lock selected");
                        // Before any such navigation the field is null, and the command does
                        // nothing beyond logging.
                        _eLock7019Selected?.Invoke();
                    });
                }
                return _selectELock7019Command; 
            }
        }
        //--
        public ICommand SelectELock7001Command
        {
            get
            {
                if (_selectELock7001Command == null)
                {
                    _selectELock7001Command = new RelayCommand(p =>
                    {
                        _logger.LogDebug("ELock7001 lock selected");
                        _elock7001Selected?.Invoke();
                    });
                }
                return _selectELock7001Command;
            }
        }
        //
        // Constructor:
        //
        public LockSelectPage(ILogger<LockSelectPage> logger)
        {
            _logger = logger;
        }
        //
        // Implements INavigatable:
        //
        public void OnNavigatedTo(object parameter)
        {
            var navigationParams = parameter as LockSelectionNavigationArgs;
            //--
            if (navigationParams == null)
            {
                // A parameter of another type leaves both callbacks as they were and skips the log
                // entry.
                return;
            }
            //--
            _logger.LogDebug(GetType().Name + " was open");
            //--
            _eLock7019Selected = navigationParams.OnELock7019Selected;
            //--
            _elock7001Selected = navigationParams.OnELock7001Selected;
        }
        /// <summary>
        /// Leaving the page keeps the callbacks, so the commands still act if this instance is
        /// shown again without new arguments.
        /// </summary>
        public void OnNavigatedFrom(object parameter)
        {
        }
    }
}
