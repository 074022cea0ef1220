// Stand-in for WMI (System.Management) used off Windows; see README.
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> _properties;

        internal ManagementBaseObject(Dictionary<string, object> properties)
        {
            _properties = properties;
        }

        /// <summary>
        /// A property the object does not have reads as null.
        /// </summary>
        public object this[string propertyName]
        {
            get { return _properties.TryGetValue(propertyName, out var value) ? value : null; }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(Dictionary<string, object> properties)
            : base(properties)
        {
        }
    }
}
