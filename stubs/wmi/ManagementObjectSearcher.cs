// Stand-in for System.Management.ManagementObjectSearcher (WMI), which Mono leaves unimplemented.
// "SELECT * FROM Class" answers the instances of Class from the repository file named by the
// WMI_REPOSITORY environment variable: each instance is a header line "[Class]" followed by lines
// "Property = type:value", type one of string, boolean, uint16, uint32, uint64, datetime (a DMTF
// string, returned as the string like WMI does). Blank lines and lines starting with '#' are skipped.
namespace System.Management {
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text.RegularExpressions;

    public class ManagementObjectSearcher : IDisposable {
        /// <summary>
        /// Only a bare "SELECT * FROM Class" is accepted; WHERE clauses, property lists and other
        /// WQL that the real searcher runs against live WMI make Get throw here.
        /// </summary>
        private static readonly Regex SelectAll = new Regex(@"^\s*SELECT\s+\*\s+FROM\s+(\w+)\s*$", RegexOptions.IgnoreCase);

        private readonly string query;

        public ManagementObjectSearcher(string query) {
            this.query = query;
        }

        public ManagementObjectCollection Get() {
            Match match = SelectAll.Match(this.query ?? "");
            if (!match.Success)
                throw new ManagementException("Invalid query: " + this.query);

            string path = Environment.GetEnvironmentVariable("WMI_REPOSITORY");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                throw new ManagementException("No WMI repository: set WMI_REPOSITORY to a repository file (now '" + path + "').");

            string className = match.Groups[1].Value;
            bool known = false;
            List<ManagementObject> found = new List<ManagementObject>();
            Dictionary<string, object> current = null;
            string[] lines = File.ReadAllLines(path);
            for (int i = 0; i < lines.Length; i++) {
                string line = lines[i].Trim();
                if (line.Length == 0 || line[0] == '#')
                    continue;

                if (line[0] == '[' && line[line.Length - 1] == ']') {
                    current = null;
                    if (string.Equals(line.Substring(1, line.Length - 2).Trim(), className, StringComparison.OrdinalIgnoreCase)) {
                        known = true;
                        current = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                        found.Add(new ManagementObject(current));
                    }
                    continue;
                }

                int equals = line.IndexOf('=');
                int colon = equals < 0 ? -1 : line.IndexOf(':', equals);
                if (colon < 0)
                    throw new ManagementException(path + ":" + (i + 1) + ": expected 'Property = type:value' or '[Class]'.");
                if (current != null)
                    current[line.Substring(0, equals).Trim()] = Parse(line.Substring(equals + 1, colon - equals - 1).Trim(), line.Substring(colon + 1), path + ":" + (i + 1));
            }

            // Every header adds an instance, so a class that appears in the file never yields an
            // empty collection. A class that is missing throws instead, whereas WMI returns an
            // empty collection for an existing class with no instances.
            if (!known)
                throw new ManagementException("Invalid class: " + className + " is not in " + path + ".");
            return new ManagementObjectCollection(found);
        }

        private static object Parse(string type, string value, string where) {
            try {
                switch (type) {
                    case "string":
                    case "datetime":
                        return value;
                    case "boolean":
                        return bool.Parse(value);
                    case "uint16":
                        return ushort.Parse(value, CultureInfo.InvariantCulture);
                    case "uint32":
                        return uint.Parse(value, CultureInfo.InvariantCulture);
                    case "uint64":
                        return ulong.Parse(value, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException) {
                throw new ManagementException(where + ": '" + value + "' is not a " + type + ".");
            }
            throw new ManagementException(where + ": unknown type '" + type + "'.");
        }

        // The stand-in holds no WMI handle, so there is nothing to release.
        public void Dispose() {
        }
    }
}
