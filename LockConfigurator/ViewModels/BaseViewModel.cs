/*
 * Keeps per-property validation messages for INotifyDataErrorInfo. Derived view models call
 * AddError and ClearErrors, which raise ErrorsChanged only when the stored messages actually
 * change, and bindings read the messages through GetErrors.
 */
using LockConfigurator.Common;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;


namespace LockConfigurator.ViewModels
{
    public class BaseViewModel : Notifier, INotifyDataErrorInfo
    {
        private readonly Dictionary<string, List<string>> _errors = new Dictionary<string, List<string>>();

        /// <summary>
        /// AddError always adds a message after creating a key, so every key holds at least one
        /// message. This means any key present signals a real error.
        /// </summary>
        public bool HasErrors => _errors.Any();

        public event System.EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public void Update()
        {
            NotifyAllPropertyChanged();
        }

        public IEnumerable GetErrors(string propertyName)
        {
            // Returns null, not an empty sequence, for an empty name or for a property with no
            // messages.
            if (string.IsNullOrEmpty(propertyName) || !_errors.ContainsKey(propertyName))
                return null;

            return _errors[propertyName];
        }

        protected void AddError(string propertyName, string error)
        {
            if (!_errors.ContainsKey(propertyName))
                _errors[propertyName] = new List<string>();

            // A repeated message is ignored and raises no event.
            if (!_errors[propertyName].Contains(error))
            {
                _errors[propertyName].Add(error);
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }

        protected void ClearErrors(string propertyName)
        {
            if (_errors.ContainsKey(propertyName))
            {
                // The property's whole list is dropped at once, not one message at a time.
                _errors.Remove(propertyName);
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }

        protected bool HaveError(string propertyName) => _errors.ContainsKey(propertyName);
    }
}
