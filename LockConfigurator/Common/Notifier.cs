/*
 * Base class for INotifyPropertyChanged. OnPropertyChanged defaults to the caller's member name,
 * and NotifyAllPropertyChanged raises one event per public property found by reflection.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace LockConfigurator.Common
{
    public class Notifier : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void NotifyAllPropertyChanged()
        {
            // GetType() returns the runtime type, so a derived class's properties are included,
            // each with its own event.
            NotifyPropertiesChanged(GetType().GetProperties());
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void NotifyPropertyChanged(PropertyInfo prop)
        {
            OnPropertyChanged(prop.Name);
        }

        private void NotifyPropertiesChanged(IEnumerable<PropertyInfo> propList)
        {
            foreach (var prop in propList)
            {
                NotifyPropertyChanged(prop);
            }
        }
    }
}
