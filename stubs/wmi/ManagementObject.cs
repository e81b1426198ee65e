// Stand-in for System.Management.ManagementObject (WMI), which Mono leaves unimplemented:
// one instance read from the WMI_REPOSITORY file, its properties already typed.
namespace System.Management {
    using System.Collections.Generic;

    public class ManagementObject : IDisposable {
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties) {
            this.properties = properties;
        }

        // The property's typed value, or null when the instance lacks it.
        public object this[string propertyName] {
            get {
                object value;
                return this.properties.TryGetValue(propertyName, out value) ? value : null;
            }
        }

        // The stand-in holds no WMI handle, so there is nothing to release.
        public void Dispose() {
        }
    }
}
