// Stand-in for System.Management.ManagementDateTimeConverter (WMI), which Mono leaves unimplemented:
// turns a DMTF date "yyyyMMddHHmmss.ffffff+UUU" (UUU = UTC offset in minutes) into local time.
namespace System.Management {
    using System.Globalization;

    public static class ManagementDateTimeConverter {
        public static DateTime ToDateTime(string dmtfDate) {
            DateTime time;
            int offset;
            if (dmtfDate == null || dmtfDate.Length != 25
                || (dmtfDate[21] != '+' && dmtfDate[21] != '-')
                || !DateTime.TryParseExact(dmtfDate.Substring(0, 21), "yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture, DateTimeStyles.None, out time)
                || !int.TryParse(dmtfDate.Substring(22), NumberStyles.None, CultureInfo.InvariantCulture, out offset)) {
                throw new ArgumentOutOfRangeException("dmtfDate", dmtfDate, "Not a DMTF date.");
            }

            if (dmtfDate[21] == '-')
                offset = -offset;
            DateTime utc = DateTime.SpecifyKind(time.AddMinutes(-offset), DateTimeKind.Utc);
            return utc.ToLocalTime();
        }
    }
}
