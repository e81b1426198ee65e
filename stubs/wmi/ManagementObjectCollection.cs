// Stand-in for System.Management.ManagementObjectCollection (WMI), which Mono leaves unimplemented:
// the instances a ManagementObjectSearcher found in the repository file.
namespace System.Management {
    using System.Collections;
    using System.Collections.Generic;

    public class ManagementObjectCollection : IEnumerable, IDisposable {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects) {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator() {
            return this.objects.GetEnumerator();
        }

        // The stand-in holds no WMI handle, so there is nothing to release.
        public void Dispose() {
        }
    }
}
