/*
 * Base helpers for the WMI readers: GetValue returns a property as text, or "" when it is null,
 * and GetDateTimeValue parses a DMTF date string into a DateTime, or returns null.
 */
namespace DrabeRia.Libs {
    using System;
    using System.Management;

    public class WMIClient {
        public string GetValue(ManagementObject obj, string propertyName) {
            if (obj[propertyName] != null)
                return obj[propertyName].ToString();
            return "";
        }

        public DateTime? GetDateTimeValue(ManagementObject obj, string propertyName) {

            if (obj[propertyName] != null)
                return ManagementDateTimeConverter.ToDateTime(obj[propertyName].ToString());
            return null;
        }
    }
}
