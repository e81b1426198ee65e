/*
 * Stand-in for mbclean.dll, the native engine behind MbCleanFactory that removes the installed
 * product and downloads/installs it again. That DLL works on a Windows machine; this library works
 * on a folder that stands for the installed product, named by MBCLEAN_ROOT:
 *  - DoCleanupAsyncV3 removes the folder's files on its own thread. A file named *.locked is "in use":
 *    it stays, and the cleanup asks for a reboot. With the backup flag every file is first copied to
 *    <root>.backup/; unless the MB4 uninstaller is skipped, a file mb4.settings is migrated to
 *    <root>.mb4-settings. Nothing is removed while the folder holds a file named tamper-protection.
 *    The log, naming each file and the product list given to LoadProductInfo, is <root>.cleanup.log.
 *  - PreparePostReboot lists the leftovers in the marker <root>.pending-reboot (IsPostReboot: it exists);
 *    ProcessPostRebootAsync removes them on its own thread and logs to <root>.postreboot.log.
 *  - The downloads copy the package (MBCLEAN_PACKAGE, MBCLEAN_BETA_PACKAGE, MBCLEAN_VPN_PACKAGE) into the
 *    folder as <name>.download in chunks of MBCLEAN_CHUNK_SIZE bytes (default 65536), waiting
 *    MBCLEAN_CHUNK_DELAY_MS after each, then install it by renaming it to <name>.
 * Every step is also sent to the log callback. Strings crossing to the caller are UTF-16 (LPWStr).
 * Build: gcc -shared -fPIC -O2 -Wall -o stubs/bin/libmbclean.so stubs/mbclean/mbclean.c -lpthread
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

typedef int BOOL;
typedef uint16_t WCHAR;
#define TRUE 1
#define FALSE 0

typedef struct { BOOL bSuccess; BOOL bNeedReboot; int RemovedComponentId; WCHAR *LogFileName;
                 BOOL bBackupSucceeded; BOOL bMB4MigrationSucceeded; } CLEANUP_CALLBACK_PARAMS;
typedef struct { BOOL bSuccess; BOOL bCanUpgrade; WCHAR *LogFileName; } POSTREBOOT_RESULT_PARAMS;
typedef struct { WCHAR *LogEntry; WCHAR *FunctionName; int LineNo; int Level; } LOG_PARAMS;
typedef struct { WCHAR *FileName; int FileSize; int Range; } START_DOWNLOAD_PARAMS;

enum { LOG_INFORMATION, LOG_WARNING, LOG_ERROR };
enum { START_DOWNLOAD, DOWNLOAD_PROGRESS, DOWNLOAD_SUCCESS, NETWORK_FAILURE, DOWNLOAD_FAILURE,
       DOWNLOAD_ABORT, INSTALLATION_FAILURE, INSTALLATION_SUCCESS };

typedef void (*CLEANUP_CALLBACK)(CLEANUP_CALLBACK_PARAMS *);
typedef void (*POSTREBOOT_CALLBACK)(POSTREBOOT_RESULT_PARAMS *);
typedef void (*LOG_CALLBACK)(LOG_PARAMS *);
typedef void (*INSTALLATION_CALLBACK)(int msg, void *params);

static LOG_CALLBACK g_log;
static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static char *g_products;
static volatile int g_cancel;
static int g_downloading;

/* UTF-8 to UTF-16 in malloc'd memory. */
static WCHAR *to_utf16(const char *s)
{
    size_t n = strlen(s), o = 0;
    WCHAR *w = malloc((n + 1) * sizeof(WCHAR));
    const unsigned char *p = (const unsigned char *)s;
    while (*p) {
        uint32_t c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more) c &= 0x3F >> more;
        while (more-- && (*p & 0xC0) == 0x80) c = (c << 6) | (*p++ & 0x3F);
        if (c >= 0x10000) {
            c -= 0x10000;
            w[o++] = 0xD800 | (c >> 10);
            w[o++] = 0xDC00 | (c & 0x3FF);
        } else {
            w[o++] = (WCHAR)c;
        }
    }
    w[o] = 0;
    return w;
}

/* UTF-16 to UTF-8 in malloc'd memory. */
static char *to_utf8(const WCHAR *w)
{
    size_t n = 0, o = 0;
    while (w && w[n]) n++;
    char *s = malloc(n * 3 + 1);
    for (size_t i = 0; i < n; i++) {
        uint32_t c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
        if (c < 0x80) s[o++] = c;
        else if (c < 0x800) { s[o++] = 0xC0 | (c >> 6); s[o++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { s[o++] = 0xE0 | (c >> 12); s[o++] = 0x80 | ((c >> 6) & 0x3F); s[o++] = 0x80 | (c & 0x3F); }
        else { s[o++] = 0xF0 | (c >> 18); s[o++] = 0x80 | ((c >> 12) & 0x3F); s[o++] = 0x80 | ((c >> 6) & 0x3F); s[o++] = 0x80 | (c & 0x3F); }
    }
    s[o] = 0;
    return s;
}

/* Sends a step to the registered log callback and writes it to the job's log file, if any. */
static void mb_log(FILE *file, int level, const char *func, int line, const char *fmt, ...)
{
    static const char *names[] = { "INFO", "WARNING", "ERROR" };
    char text[4096];
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(text, sizeof text, fmt, ap);
    va_end(ap);
    if (file) fprintf(file, "%s: %s\n", names[level], text);
    pthread_mutex_lock(&g_lock);
    LOG_CALLBACK cb = g_log;
    pthread_mutex_unlock(&g_lock);
    if (!cb) return;
    /* The caller may replace the pointers in the struct when it marshals it back: free our own copies. */
    WCHAR *entry = to_utf16(text), *function = to_utf16(func);
    LOG_PARAMS params = { entry, function, line, level };
    cb(&params);
    free(entry);
    free(function);
}
#define LOG(file, level, ...) mb_log(file, level, __func__, __LINE__, __VA_ARGS__)

/* The product folder, or NULL (logged) when MBCLEAN_ROOT does not name a folder. */
static const char *product_root(void)
{
    const char *root = getenv("MBCLEAN_ROOT");
    struct stat st;
    if (!root || !*root || stat(root, &st) != 0 || !S_ISDIR(st.st_mode)) {
        LOG(NULL, LOG_ERROR, "the product folder (MBCLEAN_ROOT=%s) does not exist", root ? root : "");
        return NULL;
    }
    return root;
}

/* A path beside the product folder: <root><suffix>. */
static char *beside_root(const char *root, const char *suffix)
{
    char *path;
    size_t n = strlen(root);
    while (n > 1 && root[n - 1] == '/') n--;
    if (asprintf(&path, "%.*s%s", (int)n, root, suffix) < 0) return NULL;
    return path;
}

static int ends_with(const char *s, const char *tail)
{
    size_t n = strlen(s), m = strlen(tail);
    return n >= m && strcmp(s + n - m, tail) == 0;
}

static void mkdir_parents(const char *path)
{
    char *copy = strdup(path);
    for (char *p = copy + 1; *p; p++) {
        if (*p == '/') { *p = 0; mkdir(copy, 0755); *p = '/'; }
    }
    free(copy);
}

static int copy_file(const char *from, const char *to)
{
    char buf[65536];
    ssize_t n = 0;
    int in = open(from, O_RDONLY), out = -1, ok = 0;
    if (in >= 0) {
        mkdir_parents(to);
        out = open(to, O_WRONLY | O_CREAT | O_TRUNC, 0644);
    }
    if (out >= 0) {
        while ((n = read(in, buf, sizeof buf)) > 0 && write(out, buf, n) == n) { }
        ok = n == 0;
    }
    if (in >= 0) close(in);
    if (out >= 0 && close(out) != 0) ok = 0;
    return ok;
}

/* ---------- cleanup ---------- */

typedef struct {
    CLEANUP_CALLBACK callback;
    unsigned componentId;
    BOOL backup, isRepair, skipMB4Uninstaller;
    char *version, *root, *products;
    FILE *log;
    char *backupDir;
    int removed, locked, failed, backupFailed;
} CLEANUP_JOB;

/* Removes the files under dir (rel: its path inside the root), keeping the ones in use. */
static void clean_folder(CLEANUP_JOB *job, const char *dir, const char *rel)
{
    DIR *d = opendir(dir);
    struct dirent *e;
    if (!d) { job->failed++; LOG(job->log, LOG_ERROR, "cannot read %s: %s", dir, strerror(errno)); return; }
    while ((e = readdir(d)) != NULL) {
        if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, "..")) continue;
        char *path, *relPath;
        struct stat st;
        if (asprintf(&path, "%s/%s", dir, e->d_name) < 0) continue;
        if (asprintf(&relPath, "%s%s", rel, e->d_name) < 0) { free(path); continue; }
        if (lstat(path, &st) == 0 && S_ISDIR(st.st_mode)) {
            char *sub;
            if (asprintf(&sub, "%s/", relPath) >= 0) { clean_folder(job, path, sub); free(sub); }
            if (rmdir(path) == 0) LOG(job->log, LOG_INFORMATION, "removed folder %s", path);
        } else {
            if (job->backupDir) {
                char *to;
                if (asprintf(&to, "%s/%s", job->backupDir, relPath) >= 0) {
                    if (copy_file(path, to)) LOG(job->log, LOG_INFORMATION, "backed up %s to %s", path, to);
                    else { job->backupFailed++; LOG(job->log, LOG_ERROR, "cannot back up %s", path); }
                    free(to);
                }
            }
            if (ends_with(e->d_name, ".locked")) {
                job->locked++;
                LOG(job->log, LOG_WARNING, "in use, left for after the reboot: %s", path);
            } else if (unlink(path) == 0) {
                job->removed++;
                LOG(job->log, LOG_INFORMATION, "removed %s", path);
            } else {
                job->failed++;
                LOG(job->log, LOG_ERROR, "cannot remove %s: %s", path, strerror(errno));
            }
        }
        free(path);
        free(relPath);
    }
    closedir(d);
}

static void *cleanup_thread(void *arg)
{
    CLEANUP_JOB *job = arg;
    CLEANUP_CALLBACK_PARAMS params = { FALSE, FALSE, (int)job->componentId, NULL, FALSE, FALSE };
    char *logPath = beside_root(job->root, ".cleanup.log");
    char *tamper, *mb4;
    job->log = fopen(logPath, "w");
    LOG(job->log, LOG_INFORMATION, "cleanup of component %u in %s (caller version %s, repair %s, backup %s)",
        job->componentId, job->root, job->version, job->isRepair ? "yes" : "no", job->backup ? "yes" : "no");
    LOG(job->log, LOG_INFORMATION, "products: %s", job->products ? job->products : "(none loaded)");

    if (asprintf(&tamper, "%s/tamper-protection", job->root) >= 0 && access(tamper, F_OK) == 0) {
        LOG(job->log, LOG_ERROR, "tamper protection is active: nothing removed");
    } else {
        if (asprintf(&mb4, "%s/mb4.settings", job->root) >= 0) {
            char *to = beside_root(job->root, ".mb4-settings");
            if (job->skipMB4Uninstaller) {
                LOG(job->log, LOG_INFORMATION, "MB4 uninstaller skipped: no settings migrated");
            } else if (access(mb4, F_OK) != 0) {
                LOG(job->log, LOG_INFORMATION, "no MB4 settings to migrate");
            } else if (copy_file(mb4, to)) {
                params.bMB4MigrationSucceeded = TRUE;
                LOG(job->log, LOG_INFORMATION, "migrated MB4 settings to %s", to);
            } else {
                LOG(job->log, LOG_ERROR, "cannot migrate MB4 settings to %s", to);
            }
            free(to);
            free(mb4);
        }
        if (job->backup) job->backupDir = beside_root(job->root, ".backup");
        clean_folder(job, job->root, "");
        params.bSuccess = job->locked == 0 && job->failed == 0;
        params.bNeedReboot = job->locked > 0;
        params.bBackupSucceeded = job->backup && job->backupFailed == 0;
        LOG(job->log, params.bSuccess ? LOG_INFORMATION : LOG_WARNING,
            "cleanup done: %d removed, %d in use, %d failed", job->removed, job->locked, job->failed);
    }
    free(tamper);
    if (job->log) fclose(job->log);

    WCHAR *logName = to_utf16(logPath);
    params.LogFileName = logName;
    job->callback(&params);
    free(logName);
    free(logPath);
    free(job->backupDir);
    free(job->version);
    free(job->products);
    free(job->root);
    free(job);
    return NULL;
}

static BOOL start_thread(void *(*fn)(void *), void *arg)
{
    pthread_t t;
    if (pthread_create(&t, NULL, fn, arg) != 0) return FALSE;
    pthread_detach(t);
    return TRUE;
}

BOOL RegisterLogCallback(LOG_CALLBACK callback)
{
    pthread_mutex_lock(&g_lock);
    g_log = callback;
    pthread_mutex_unlock(&g_lock);
    return callback != NULL;
}

BOOL LoadProductInfo(const WCHAR *productInfo)
{
    char *text = to_utf8(productInfo);
    if (!*text) {
        free(text);
        LOG(NULL, LOG_ERROR, "empty product information");
        return FALSE;
    }
    pthread_mutex_lock(&g_lock);
    free(g_products);
    g_products = text;
    pthread_mutex_unlock(&g_lock);
    LOG(NULL, LOG_INFORMATION, "product information loaded (%zu bytes)", strlen(text));
    return TRUE;
}

BOOL DoCleanupAsyncV3(unsigned deleteComponentId, CLEANUP_CALLBACK callback, BOOL backup,
                      const WCHAR *mbl4Version, BOOL isRepairCleanup, BOOL skipMB4Uninstaller)
{
    const char *root = product_root();
    if (!root || !callback) return FALSE;
    CLEANUP_JOB *job = calloc(1, sizeof *job);
    job->callback = callback;
    job->componentId = deleteComponentId;
    job->backup = backup;
    job->isRepair = isRepairCleanup;
    job->skipMB4Uninstaller = skipMB4Uninstaller;
    job->version = to_utf8(mbl4Version);
    job->root = strdup(root);
    pthread_mutex_lock(&g_lock);
    job->products = g_products ? strdup(g_products) : NULL;
    pthread_mutex_unlock(&g_lock);
    if (start_thread(cleanup_thread, job)) return TRUE;
    LOG(NULL, LOG_ERROR, "cannot start the cleanup");
    free(job->version); free(job->root); free(job->products); free(job);
    return FALSE;
}

/* ---------- post-reboot ---------- */

/* Writes the path of every file left under dir to the marker; returns how many. */
static int list_leftovers(const char *dir, FILE *marker)
{
    int count = 0;
    DIR *d = opendir(dir);
    struct dirent *e;
    if (!d) return 0;
    while ((e = readdir(d)) != NULL) {
        char *path;
        struct stat st;
        if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, "..")) continue;
        if (asprintf(&path, "%s/%s", dir, e->d_name) < 0) continue;
        if (lstat(path, &st) == 0 && S_ISDIR(st.st_mode)) count += list_leftovers(path, marker);
        else { fprintf(marker, "%s\n", path); count++; }
        free(path);
    }
    closedir(d);
    return count;
}

/* Removes the empty folders under dir; returns how many entries remain. */
static int prune_folders(const char *dir)
{
    int remain = 0;
    DIR *d = opendir(dir);
    struct dirent *e;
    if (!d) return 0;
    while ((e = readdir(d)) != NULL) {
        char *path;
        struct stat st;
        if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, "..")) continue;
        if (asprintf(&path, "%s/%s", dir, e->d_name) < 0) continue;
        if (!(lstat(path, &st) == 0 && S_ISDIR(st.st_mode) && prune_folders(path) == 0 && rmdir(path) == 0)) remain++;
        free(path);
    }
    closedir(d);
    return remain;
}

/* TRUE when the marker of a pending post-reboot is there. */
static BOOL pending_marker(const char *root)
{
    char *markerPath = beside_root(root, ".pending-reboot");
    struct stat st;
    BOOL pending = stat(markerPath, &st) == 0 && S_ISREG(st.st_mode);
    free(markerPath);
    return pending;
}

BOOL PreparePostReboot(void)
{
    const char *root = product_root();
    if (!root) return FALSE;
    char *markerPath = beside_root(root, ".pending-reboot");
    FILE *marker = fopen(markerPath, "w");
    int count = 0;
    if (marker) {
        count = list_leftovers(root, marker);
        if (fclose(marker) != 0) count = -1;
    }
    if (count <= 0) {
        unlink(markerPath);
        LOG(NULL, LOG_ERROR, "cannot prepare the post-reboot work in %s (%s)", markerPath,
            count == 0 && marker ? "nothing is left" : strerror(errno));
    } else {
        LOG(NULL, LOG_INFORMATION, "%d file(s) left for after the reboot, listed in %s", count, markerPath);
    }
    free(markerPath);
    return count > 0;
}

BOOL IsPostReboot(void)
{
    const char *root = product_root();
    if (!root) return FALSE;
    BOOL pending = pending_marker(root);
    LOG(NULL, LOG_INFORMATION, "post-reboot work %s", pending ? "pending" : "not pending");
    return pending;
}

typedef struct { POSTREBOOT_CALLBACK callback; char *root; } POSTREBOOT_JOB;

static void *postreboot_thread(void *arg)
{
    POSTREBOOT_JOB *job = arg;
    POSTREBOOT_RESULT_PARAMS params = { TRUE, FALSE, NULL };
    char *markerPath = beside_root(job->root, ".pending-reboot");
    char *logPath = beside_root(job->root, ".postreboot.log");
    FILE *log = fopen(logPath, "w"), *marker = fopen(markerPath, "r");
    char line[4096];
    LOG(log, LOG_INFORMATION, "post-reboot work in %s", job->root);
    while (marker && fgets(line, sizeof line, marker)) {
        line[strcspn(line, "\n")] = 0;
        if (!*line) continue;
        if (unlink(line) == 0 || errno == ENOENT) {
            LOG(log, LOG_INFORMATION, "removed %s", line);
        } else {
            params.bSuccess = FALSE;
            LOG(log, LOG_ERROR, "cannot remove %s: %s", line, strerror(errno));
        }
    }
    if (!marker) {
        params.bSuccess = FALSE;
        LOG(log, LOG_ERROR, "the post-reboot list %s is gone", markerPath);
    } else {
        fclose(marker);
        unlink(markerPath);
    }
    params.bCanUpgrade = prune_folders(job->root) == 0;
    LOG(log, params.bSuccess ? LOG_INFORMATION : LOG_WARNING, "post-reboot work %s; the folder is %s",
        params.bSuccess ? "done" : "incomplete", params.bCanUpgrade ? "empty: ready for an upgrade" : "not empty");
    if (log) fclose(log);

    WCHAR *logName = to_utf16(logPath);
    params.LogFileName = logName;
    job->callback(&params);
    free(logName);
    free(logPath);
    free(markerPath);
    free(job->root);
    free(job);
    return NULL;
}

BOOL ProcessPostRebootAsync(POSTREBOOT_CALLBACK callback)
{
    const char *root = product_root();
    if (!root || !callback) return FALSE;
    if (!pending_marker(root)) {
        LOG(NULL, LOG_ERROR, "no post-reboot work is pending in %s", root);
        return FALSE;
    }
    POSTREBOOT_JOB *job = malloc(sizeof *job);
    job->callback = callback;
    job->root = strdup(root);
    if (start_thread(postreboot_thread, job)) return TRUE;
    free(job->root);
    free(job);
    return FALSE;
}

/* ---------- downloads ---------- */

typedef struct { INSTALLATION_CALLBACK callback; BOOL abortInstall; char *root; const char *kind, *packageVar; } DOWNLOAD_JOB;

static long env_number(const char *name, long fallback)
{
    const char *v = getenv(name);
    long n = v && *v ? strtol(v, NULL, 10) : fallback;
    return n > 0 ? n : fallback;
}

/* Ends the download: a new one may start, then the caller hears the outcome. */
static void finish_download(DOWNLOAD_JOB *job, int msg)
{
    pthread_mutex_lock(&g_lock);
    g_downloading = 0;
    pthread_mutex_unlock(&g_lock);
    job->callback(msg, NULL);
}

static void *download_thread(void *arg)
{
    DOWNLOAD_JOB *job = arg;
    const char *package = getenv(job->packageVar);
    long chunk = env_number("MBCLEAN_CHUNK_SIZE", 65536), delayMs = getenv("MBCLEAN_CHUNK_DELAY_MS") ? env_number("MBCLEAN_CHUNK_DELAY_MS", 0) : 0;
    int in = package && *package ? open(package, O_RDONLY) : -1, out = -1;
    struct stat st;
    if (in < 0 || fstat(in, &st) != 0 || !S_ISREG(st.st_mode)) {
        LOG(NULL, LOG_ERROR, "%s download failed: no package at %s=%s", job->kind, job->packageVar, package ? package : "");
        if (in >= 0) close(in);
        finish_download(job, DOWNLOAD_FAILURE);
        goto done;
    }
    const char *name = strrchr(package, '/') ? strrchr(package, '/') + 1 : package;
    char *partPath, *installPath, *buf = malloc(chunk);
    if (asprintf(&partPath, "%s/%s.download", job->root, name) < 0) partPath = NULL;
    if (asprintf(&installPath, "%s/%s", job->root, name) < 0) installPath = NULL;

    WCHAR *wname = to_utf16(name);
    START_DOWNLOAD_PARAMS start = { wname, (int)st.st_size, (int)chunk };
    LOG(NULL, LOG_INFORMATION, "%s download of %s: %ld bytes in chunks of %ld", job->kind, package, (long)st.st_size, chunk);
    job->callback(START_DOWNLOAD, &start);
    free(wname);

    out = partPath ? open(partPath, O_WRONLY | O_CREAT | O_TRUNC, 0644) : -1;
    if (out < 0) {
        LOG(NULL, LOG_ERROR, "cannot write %s: %s", partPath ? partPath : name, strerror(errno));
        finish_download(job, DOWNLOAD_FAILURE);
    } else {
        long done = 0;
        ssize_t n = 0;
        int msg = -1;
        for (;;) {
            if (g_cancel) { msg = DOWNLOAD_ABORT; break; }
            n = read(in, buf, chunk);
            if (n <= 0) break;
            if (write(out, buf, n) != n) { msg = DOWNLOAD_FAILURE; break; }
            done += n;
            LOG(NULL, LOG_INFORMATION, "downloaded %ld of %ld bytes of %s", done, (long)st.st_size, name);
            job->callback(DOWNLOAD_PROGRESS, NULL);
            if (delayMs) usleep(delayMs * 1000);
        }
        if (close(out) != 0 && msg < 0) msg = DOWNLOAD_FAILURE;
        if (msg < 0 && (n < 0 || done != st.st_size)) msg = NETWORK_FAILURE;
        if (msg == DOWNLOAD_ABORT) LOG(NULL, LOG_WARNING, "%s download of %s cancelled after %ld bytes", job->kind, name, done);
        else if (msg >= 0) LOG(NULL, LOG_ERROR, "%s download of %s failed after %ld bytes", job->kind, name, done);
        if (msg >= 0) {
            unlink(partPath);
            finish_download(job, msg);
        } else if (job->abortInstall) {
            LOG(NULL, LOG_INFORMATION, "%s downloaded to %s; installation not run, as asked", name, partPath);
            finish_download(job, DOWNLOAD_SUCCESS);
        } else {
            job->callback(DOWNLOAD_SUCCESS, NULL);
            BOOL installed = rename(partPath, installPath) == 0;
            if (installed) LOG(NULL, LOG_INFORMATION, "%s installed as %s", name, installPath);
            else LOG(NULL, LOG_ERROR, "cannot install %s: %s", installPath, strerror(errno));
            finish_download(job, installed ? INSTALLATION_SUCCESS : INSTALLATION_FAILURE);
        }
    }
    close(in);
    free(buf);
    free(partPath);
    free(installPath);
done:
    free(job->root);
    free(job);
    return NULL;
}

static BOOL start_download(INSTALLATION_CALLBACK callback, BOOL abortInstall, const char *kind, const char *packageVar)
{
    const char *root = product_root();
    if (!root || !callback) return FALSE;
    pthread_mutex_lock(&g_lock);
    BOOL busy = g_downloading;
    g_downloading = 1;
    g_cancel = 0;
    pthread_mutex_unlock(&g_lock);
    if (busy) {
        LOG(NULL, LOG_ERROR, "a download is already running");
        return FALSE;
    }
    DOWNLOAD_JOB *job = malloc(sizeof *job);
    job->callback = callback;
    job->abortInstall = abortInstall;
    job->root = strdup(root);
    job->kind = kind;
    job->packageVar = packageVar;
    if (start_thread(download_thread, job)) return TRUE;
    pthread_mutex_lock(&g_lock);
    g_downloading = 0;
    pthread_mutex_unlock(&g_lock);
    free(job->root);
    free(job);
    return FALSE;
}

BOOL DoDownloadInstallation(INSTALLATION_CALLBACK callback, BOOL abortInstall)
{
    return start_download(callback, abortInstall, "product", "MBCLEAN_PACKAGE");
}

BOOL DoDownloadBetaInstallation(INSTALLATION_CALLBACK callback, BOOL abortInstall)
{
    return start_download(callback, abortInstall, "beta", "MBCLEAN_BETA_PACKAGE");
}

BOOL DoVPNDownloadInstallation(INSTALLATION_CALLBACK callback, BOOL abortInstall)
{
    return start_download(callback, abortInstall, "VPN", "MBCLEAN_VPN_PACKAGE");
}

void CancelDownload(void)
{
    g_cancel = 1;
    LOG(NULL, LOG_INFORMATION, "download cancel requested");
}

BOOL isTamperProtectionActive(void)
{
    const char *root = product_root();
    char *path;
    if (!root || asprintf(&path, "%s/tamper-protection", root) < 0) return FALSE;
    BOOL active = access(path, F_OK) == 0;
    free(path);
    LOG(NULL, LOG_INFORMATION, "tamper protection %s", active ? "active" : "not active");
    return active;
}
