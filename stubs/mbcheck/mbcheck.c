/*
 * Stand-in for the native mbcheck.dll, which reads a Windows machine for the MB-Check report
 * (its entry points are those src/NativeMbCheckApi.cs declares). Built as libmbcheck.so, which
 * Mono loads for DllImport("mbcheck.dll"). It reads the machine from a text file instead:
 *
 *   path in the environment variable MBCHECK_MACHINE; blank lines and lines starting with # skipped;
 *   one record a line:   FunctionName|field|field|...   (no escaping: a field cannot hold '|')
 *   - fields come in the order of the C# structure's fields (pointers and counts excluded); a
 *     missing trailing field is a null string / 0; flags are 1/0 (also true/yes); numbers decimal.
 *   - a list function (GetServiceList, GetQuarantineList, ...) returns one element per record of
 *     its name; a structure function uses its first record; no record: the function returns FALSE.
 *   - child records follow their parent as FunctionName.Child|... and belong to it up to the next
 *     record of the parent's name:
 *       GetDraberiaFiles|DisplayName|InstallDate|InstalledFolder      (one per product)
 *         GetDraberiaFiles.File|FileName|Version|InstallationDate|FileSize|MD5Hash
 *       (GetDraberiaPrivacyFiles likewise; GetProgramDataFiles and GetMBPrivacyProgramDataFiles:
 *        one record |InstalledFolder with .File children)
 *       GetCompatibilityList|Location                GetCompatibilityList.Item|Name|Settings
 *       GetWFPResults|CategoryName                   GetWFPResults.Item|Name|Description
 *       GetBrowserDownloadDirs|DefaultBrowser        GetBrowserDownloadDirs.Browser|Name|Path
 *       GetMemoryDumpFileInfo|DumpFile|LastModifiedTime   GetMemoryDumpFileInfo.Minidump|FileName|CreateTime
 *       GetProtectionInfo|TYPE|ProtectionState       GetProtectionInfo.Exclusion|Type|Id|Value
 *         (TYPE: ANTI_EXPLOIT, ANTI_RANSOMWARE, MALWARE or WEB; the call picks the record of its type)
 *       GetSchedulerConfig|SwissArmyEarlyBootStart|TotalScannedItems|TotalThreatsDetected|
 *                          ScanPriority|LastScanTime|IsScanRecent|TotalScans
 *         GetSchedulerConfig.GlobalScanSettings|<SCAN_PARAMS fields>
 *         GetSchedulerConfig.ScheduledScan|LastTriggeredTime|OriginalTriggeredTime|Frequency|
 *                          Recurrence|RecoveryPeriod|RecoveryEnabled|RequireIdle|<SCAN_PARAMS fields>
 *   - GetServiceConfigSettings picks the record whose InstallPath (its 6th field) equals the path
 *     it is given (ignoring case); no such record: FALSE.
 *   - flag functions read Name|1 or Name|0; string functions read Name|value (no record: null).
 *
 * Every call reads the file itself (the caller runs ~50 calls at once): no state between calls.
 * Strings are returned as UTF-16 in malloc'd memory and arrays are malloc'd: Mono frees both with
 * free() (Marshal.FreeCoTaskMem, DestroyStructure, the marshaller).
 *
 * Structures are described by layout strings, one letter a field, laid out as the marshaller
 * lays out the C# structure: s = LPWStr (8 bytes), i = int/uint, b = BOOL (4 bytes), y = byte,
 * n = element count (int) and p = pointer of the child array; a leading ! means Pack = 1.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct { char **f; int n; } rec_t;
typedef struct { char *buf; rec_t *r; int n; } mach_t;

/* ---------------------------------------------------------------- the machine file */

static int load(mach_t *m)
{
    const char *path = getenv("MBCHECK_MACHINE");
    FILE *fp;
    size_t len = 0, cap = 4096, got;
    int lines = 1;
    char *p, *next;

    memset(m, 0, sizeof *m);
    if (!path || !(fp = fopen(path, "rb")))
        return 0;
    m->buf = malloc(cap + 1);
    while ((got = fread(m->buf + len, 1, cap - len, fp)) > 0) {
        len += got;
        if (len == cap)
            m->buf = realloc(m->buf, (cap *= 2) + 1);
    }
    fclose(fp);
    m->buf[len] = 0;
    for (p = m->buf; *p; p++)
        lines += *p == '\n';
    m->r = calloc(lines, sizeof(rec_t));
    for (p = m->buf; p; p = next) {
        rec_t *r = &m->r[m->n];
        int k = 1;
        char *q;

        next = strchr(p, '\n');
        if (next)
            *next++ = 0;
        if (*p && p[strlen(p) - 1] == '\r')
            p[strlen(p) - 1] = 0;
        if (!*p || *p == '#')
            continue;
        for (q = p; *q; q++)
            k += *q == '|';
        r->f = malloc(k * sizeof(char *));
        r->f[r->n++] = p;
        for (q = p; (q = strchr(q, '|')); )
            *q++ = 0, r->f[r->n++] = q;
        m->n++;
    }
    return 1;
}

static void unload(mach_t *m)
{
    int i;

    for (i = 0; i < m->n; i++)
        free(m->r[i].f);
    free(m->r);
    free(m->buf);
}

/* index of the first record named name in [from, to) whose field key equals val, or -1 */
static int find(mach_t *m, const char *name, int from, int to, int key, const char *val)
{
    int i;

    for (i = from; i < to; i++)
        if (!strcmp(m->r[i].f[0], name)
            && (!val || (key < m->r[i].n && !strcasecmp(m->r[i].f[key], val))))
            return i;
    return -1;
}

/* end of record i's children: the next record of the same name */
static int end_of(mach_t *m, int i)
{
    int j = find(m, m->r[i].f[0], i + 1, m->n, 0, NULL);

    return j < 0 ? m->n : j;
}

/* ---------------------------------------------------------------- strings */

static uint16_t *wide(const char *s)
{
    const unsigned char *u = (const unsigned char *)s;
    uint16_t *w = malloc((strlen(s) + 1) * sizeof(uint16_t)), *p = w;

    while (*u) {
        uint32_t c = *u++;
        int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;

        if (extra)
            c &= 0x3F >> extra;
        while (extra-- > 0 && (*u & 0xC0) == 0x80)
            c = (c << 6) | (*u++ & 0x3F);
        if (c >= 0x10000) {
            c -= 0x10000;
            *p++ = 0xD800 | (c >> 10);
            *p++ = 0xDC00 | (c & 0x3FF);
        } else
            *p++ = (uint16_t)c;
    }
    *p = 0;
    return w;
}

static char *narrow(const uint16_t *w)
{
    size_t n = 0;
    char *s, *p;

    while (w[n])
        n++;
    p = s = malloc(n * 3 + 1);
    for (; *w; w++) {
        uint32_t c = *w;

        if (c >= 0xD800 && c < 0xDC00 && w[1] >= 0xDC00 && w[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++w - 0xDC00);
        if (c < 0x80)
            *p++ = c;
        else if (c < 0x800)
            *p++ = 0xC0 | (c >> 6), *p++ = 0x80 | (c & 0x3F);
        else if (c < 0x10000)
            *p++ = 0xE0 | (c >> 12), *p++ = 0x80 | ((c >> 6) & 0x3F), *p++ = 0x80 | (c & 0x3F);
        else
            *p++ = 0xF0 | (c >> 18), *p++ = 0x80 | ((c >> 12) & 0x3F),
            *p++ = 0x80 | ((c >> 6) & 0x3F), *p++ = 0x80 | (c & 0x3F);
    }
    *p = 0;
    return s;
}

static int truth(const char *s)
{
    return !strcmp(s, "1") || !strcasecmp(s, "true") || !strcasecmp(s, "yes");
}

/* ---------------------------------------------------------------- structures */

/* offsets of the fields (when off) and size of the structure the layout describes */
static size_t layout(const char *lay, size_t *off)
{
    size_t pack = *lay == '!' ? 1 : 8, pos = 0, maxa = 1;
    int k;

    lay += *lay == '!';
    for (k = 0; lay[k]; k++) {
        size_t size = strchr("sp", lay[k]) ? 8 : lay[k] == 'y' ? 1 : 4;
        size_t a = size < pack ? size : pack;

        pos = (pos + a - 1) / a * a;
        if (off)
            off[k] = pos;
        pos += size;
        if (a > maxa)
            maxa = a;
    }
    return (pos + maxa - 1) / maxa * maxa;
}

static char *list(mach_t *m, const char *name, int from, int to,
                  const char *lay, const char *child, const char *clay, int *count);

/* fills dst from record ri's fields from fi on; returns the next field; children go to n/p */
static int fill(mach_t *m, int ri, int fi, char *dst,
                const char *lay, const char *child, const char *clay)
{
    rec_t *r = &m->r[ri];
    size_t off[40];
    int k, cnt = 0;
    char *arr = NULL;

    layout(lay, off);
    lay += *lay == '!';
    if (child) {
        char name[128];

        snprintf(name, sizeof name, "%s.%s", r->f[0], child);
        arr = list(m, name, ri + 1, end_of(m, ri), clay, NULL, NULL, &cnt);
    }
    for (k = 0; lay[k]; k++) {
        char *at = dst + off[k];
        const char *v = strchr("np", lay[k]) ? NULL : fi < r->n ? r->f[fi] : NULL;
        int32_t i;
        uint16_t *s;

        fi += !strchr("np", lay[k]);
        switch (lay[k]) {
        case 's':
            s = v ? wide(v) : NULL;
            memcpy(at, &s, sizeof s);
            break;
        case 'i':
            i = v ? (int32_t)strtoll(v, NULL, 10) : 0;
            memcpy(at, &i, 4);
            break;
        case 'b':
            i = v && truth(v);
            memcpy(at, &i, 4);
            break;
        case 'y':
            *at = v ? (char)strtol(v, NULL, 10) : 0;
            break;
        case 'n':
            memcpy(at, &cnt, 4);
            break;
        case 'p':
            memcpy(at, &arr, sizeof arr);
            break;
        }
    }
    return fi;
}

/* array of the records named name in [from, to), NULL when none */
static char *list(mach_t *m, const char *name, int from, int to,
                  const char *lay, const char *child, const char *clay, int *count)
{
    size_t size = layout(lay, NULL);
    char *arr;
    int i, n = 0;

    for (i = from; i < to; i++)
        n += !strcmp(m->r[i].f[0], name);
    *count = n;
    if (!n)
        return NULL;
    arr = calloc(n, size);
    for (i = from, n = 0; i < to; i++)
        if (!strcmp(m->r[i].f[0], name))
            fill(m, i, 1, arr + size * n++, lay, child, clay);
    return arr;
}

/* a {count, pointer} list structure */
static int get_list(const char *fn, void *out, const char *lay, const char *child, const char *clay)
{
    mach_t m;
    char *arr = NULL;
    int cnt = 0;

    memset(out, 0, 16);
    if (!load(&m))
        return 0;
    arr = list(&m, fn, 0, m.n, lay, child, clay, &cnt);
    unload(&m);
    memcpy(out, &cnt, 4);
    memcpy((char *)out + 8, &arr, sizeof arr);
    return cnt > 0;
}

/* one structure from the first record of fn (whose field key equals val, when val) */
static int get_one(const char *fn, void *out, const char *lay, const char *child, const char *clay,
                   int key, const char *val, int first)
{
    mach_t m;
    int i;

    memset(out, 0, layout(lay, NULL));
    if (!load(&m))
        return 0;
    i = find(&m, fn, 0, m.n, key, val);
    if (i >= 0)
        fill(&m, i, first, out, lay, child, clay);
    unload(&m);
    return i >= 0;
}

/* the value field of fn's record, or NULL */
static char *get_value(mach_t *m, const char *fn)
{
    int i = find(m, fn, 0, m->n, 0, NULL);

    return i >= 0 && m->r[i].n > 1 ? m->r[i].f[1] : NULL;
}

static int get_flag(const char *fn)
{
    mach_t m;
    char *v;
    int on = 0;

    if (load(&m)) {
        v = get_value(&m, fn);
        on = v && truth(v);
        unload(&m);
    }
    return on;
}

static uint16_t *get_text(const char *fn)
{
    mach_t m;
    char *v;
    uint16_t *s = NULL;

    if (load(&m)) {
        v = get_value(&m, fn);
        s = v ? wide(v) : NULL;
        unload(&m);
    }
    return s;
}

/* ---------------------------------------------------------------- layouts of the C# structures */

#define FILE_INFORMATION            "sssss"
#define SCAN_PARAMS                 "sssbbbbbbbbbbbbb"
#define SCHEDULED_SCAN              "psssiibb"
#define SCHEDULER_CONFIG            "ppbiisibi"
#define SERVICE_CONFIG_SETTINGS     "sssibsisissss"

/* ---------------------------------------------------------------- entry points */

#define LIST(fn, lay) \
    int fn(void *out) { return get_list(#fn, out, lay, NULL, NULL); }
#define LIST_OF(fn, lay, child, clay) \
    int fn(void *out) { return get_list(#fn, out, lay, child, clay); }
#define ONE(fn, lay) \
    int fn(void *out) { return get_one(#fn, out, lay, NULL, NULL, 0, NULL, 1); }
#define ONE_WITH(fn, lay, child, clay) \
    int fn(void *out) { return get_one(#fn, out, lay, child, clay, 0, NULL, 1); }
#define FLAG(fn) \
    int fn(void) { return get_flag(#fn); }
#define TEXT(fn) \
    uint16_t *fn(void) { return get_text(#fn); }

ONE(GetLastAccessDate, "ss")                        /* LAST_ACCESS_DATE */
ONE(GetLastLicensingError, "i")                     /* LAST_LICENSING_ERROR */
ONE(GetKeystoneFailureCount, "i")                   /* KEYSTONE_FAILURE_COUNT */
ONE(GetProxyServerSettings, "bbiss")                /* PROXY_SERVER_SETTINGS */
ONE(GetUserAccess, "s")                             /* USER_ACCESS */
ONE(GetDisplayLanguage, "is")                       /* DISPLAY_LANGUAGE */
ONE(GetAutoStartService, "s")                       /* AUTO_START_SERVICE */
ONE(GetSelfProtectionEarlyStart, "s")               /* SELF_PROTECTION_EARLY_START */
ONE(GetSelfProtectionDriverState, "s")              /* SELF_PROTECTION_DRIVER */
ONE(GetTryUsage, "s")                               /* TRY_USAGE */
ONE(GetContextMenuSettings, "s")                    /* CONTEXT_MENU_SETTING */
ONE(GetDataCollectionSettings, "s")                 /* DATA_COLLECTION_SETTING */
ONE(GetCodePage, "sss")                             /* CODE_PAGE_INFO */
ONE(GetDisplaySettings, "siss")                     /* DISPLAY_SETTINGS */
ONE(GetCommonStartupInformation, "sb")              /* COMMON_STARTUP_INFO */
ONE(GetBlockedCount, "iiiii")                       /* BLOCKED_REPORT */
ONE(GetNotificationSettings, "bbbi")                /* NOTIFICATION_SETTINGS */
ONE(GetComputerSystem, "!sssss")                    /* COMPUTER_SYSTEM */
ONE(GetUpdateInformation, "!ssssssssibbbs")         /* UPDATE_INFORMATION */
ONE(GetRTPProtectedConfig, "!sssbbbbb")             /* RTP_PROTECTION_CONFIG */
ONE(GetLogUACStatus, "!sy")                         /* UAC_SETTINGS */
ONE(GetLogWindowsOSInformation, "!sssssiisssssss")  /* Windows_OS_INFORMATION */

/* INSTALLED_FILE_LIST, BROWSER_INFO_LIST, MEMORY_DUMP_FILE_INFORMATION with their children */
ONE_WITH(GetProgramDataFiles, "snp", "File", FILE_INFORMATION)
ONE_WITH(GetMBPrivacyProgramDataFiles, "snp", "File", FILE_INFORMATION)
ONE_WITH(GetBrowserDownloadDirs, "nsp", "Browser", "ss")
ONE_WITH(GetMemoryDumpFileInfo, "ssnp", "Minidump", "ss")

LIST(GetContextEntries, "s")                        /* CONTEXT_MENU_ENTRIES of ENTRY_ITEM */
LIST(GetShellExtBlockedList, "ss")                  /* SHELLEXT_BLOCKED_LIST of BLOCKED_ITEM */
LIST(GetNetworkAdapterList, "ssb")                  /* NETWORKADAPTER_LIST */
LIST(GetPendingRebootFlag, "s")                     /* PENDING_REBOOT_LIST */
LIST(GetPendingFileRenameOperations, "ss")          /* PENDING_OPERATIONS_LIST */
LIST(GetDisabledStartUp, "sssssss")                 /* STARTUP_APP_LIST of STARTUP_INFORMATION */
LIST(GetStartupList, "sssssss")
LIST(GetInstalledApplicationList, "ss")             /* INSTALLED_APPLICATION_LIST of APPLICATION_INFO */
LIST(GetPartitionInformation, "sssibss")            /* PARTITION_INFO_LIST of PARTITION_INFO */
LIST(GetServiceList, "ssssssssssbbbi")              /* WINDOWS_SERVICE_LIST of SERVICE_ITEM */
LIST(GetDeviceDriverList, "ssssssssssbbibbb")       /* DEVICE_DRIVER_LIST of DEVICE_DRIVER_ITEM */
LIST(GetDependencies, "sssssib")                    /* DEPENDENCY_LIST of DEPENDENCY_ITEM */
LIST(GetUserAccountList, "ss")                      /* USER_ACCOUNT_LIST of USER_ACCOUNT */
LIST(GetLogAntiVirusInformation, "sss")             /* SECURITY_PRODUCT_LIST of SECURITY_SOFTWARE_ITEM */
LIST(GetLogAntiMalwareInformation, "sss")
LIST(GetLogFireWallInformation, "sss")
LIST(GetQuarantineList, "!ssss")                    /* QUARANTINE_LIST of QUARANTINE_ITEM */
LIST(GetBlockedListFromHostFile, "!s")              /* HOSTS_BLOCKED_LIST of STRING_ENTRY */

/* DRABERIA_INSTALLED_SOFTWARE of SECURITY_FILE_LIST, COMPATIBILITY_LIST of COMPATIBILITY_ENTRIES,
   WFP_LIST of WFP_CATEGORY, each element with its children */
LIST_OF(GetDraberiaFiles, "sssnp", "File", FILE_INFORMATION)
LIST_OF(GetDraberiaPrivacyFiles, "sssnp", "File", FILE_INFORMATION)
LIST_OF(GetCompatibilityList, "snp", "Item", "ss")
LIST_OF(GetWFPResults, "snp", "Item", "ss")

FLAG(IsEmbeddedXP)
FLAG(IsWin10PreviewEnabled)
FLAG(QueryWmiStatus)
FLAG(GetKovterInfection)

TEXT(GetInstallationToken)
TEXT(GetMachineId)
TEXT(GetMachineIdV3)

/* PROTECTION_INFO of the record of that PROTECTION_TYPE, with its EXCLUSION_ITEMs */
int GetProtectionInfo(void *out, int type)
{
    static const char *const names[] = { "ANTI_EXPLOIT", "ANTI_RANSOMWARE", "MALWARE", "WEB" };

    if (type < 0 || type > 3) {
        memset(out, 0, layout("snp", NULL));
        return 0;
    }
    return get_one("GetProtectionInfo", out, "snp", "Exclusion", "sss", 1, names[type], 2);
}

/* SERVICE_CONFIG_SETTINGS of the product installed at installPath */
int GetServiceConfigSettings(void *out, const uint16_t *installPath)
{
    char *path = installPath ? narrow(installPath) : NULL;
    int got = get_one("GetServiceConfigSettings", out, SERVICE_CONFIG_SETTINGS, NULL, NULL, 6, path, 1);

    free(path);
    return got;
}

/* SCHEDULER_CONFIG: GlobalScanSettings points to a SCAN_PARAMS, ScheduledScans to a
   SCHEDULED_SCAN_LIST {count, SCHEDULED_SCAN array}, each scan pointing to its SCAN_PARAMS */
int GetSchedulerConfig(void *out)
{
    size_t scan = layout(SCHEDULED_SCAN, NULL), params = layout(SCAN_PARAMS, NULL);
    char *global, *scans, *lst;
    mach_t m;
    int i, j, end, n = 0;

    memset(out, 0, layout(SCHEDULER_CONFIG, NULL));
    if (!load(&m))
        return 0;
    i = find(&m, "GetSchedulerConfig", 0, m.n, 0, NULL);
    if (i < 0) {
        unload(&m);
        return 0;
    }
    end = end_of(&m, i);
    fill(&m, i, 1, out, SCHEDULER_CONFIG, NULL, NULL);
    global = calloc(1, params);
    j = find(&m, "GetSchedulerConfig.GlobalScanSettings", i + 1, end, 0, NULL);
    if (j >= 0)
        fill(&m, j, 1, global, SCAN_PARAMS, NULL, NULL);
    for (j = i + 1; j < end; j++)
        n += !strcmp(m.r[j].f[0], "GetSchedulerConfig.ScheduledScan");
    scans = n ? calloc(n, scan) : NULL;
    for (j = i + 1, n = 0; j < end; j++)
        if (!strcmp(m.r[j].f[0], "GetSchedulerConfig.ScheduledScan")) {
            char *at = scans + scan * n++, *settings = calloc(1, params);

            fill(&m, j, fill(&m, j, 1, at, SCHEDULED_SCAN, NULL, NULL), settings, SCAN_PARAMS, NULL, NULL);
            memcpy(at, &settings, sizeof settings);
        }
    unload(&m);
    lst = calloc(1, 16);
    memcpy(lst, &n, 4);
    memcpy(lst + 8, &scans, sizeof scans);
    memcpy(out, &global, sizeof global);
    memcpy((char *)out + 8, &lst, sizeof lst);
    return 1;
}
