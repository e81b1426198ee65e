namespace DrabeRia.Libs {
    using System;
    using System.Management;

    public class WMIClient {
        public string GetValue(ManagementObject obj, string propertityName) {
            if (obj[propertityName] != null)
                return obj[propertityName].ToString();
            return "";
        }

        public DateTime? GetDateTimeValue(ManagementObject obj, string propertityName) {

            if (obj[propertityName] != null)
                return ManagementDateTimeConverter.ToDateTime(obj[propertityName].ToString());
            return null;
        }
    }
}
