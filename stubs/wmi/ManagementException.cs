// Stand-in for System.Management.ManagementException (WMI), which Mono leaves unimplemented:
// thrown for a bad query, a class the repository lacks, or a missing repository file.
namespace System.Management {
    public class ManagementException : SystemException {
        public ManagementException(string message) : base(message) {
        }
    }
}
