/*
 * Stand-in for AdaptBoot.dll, the robot controller's native client library (built as
 * libAdaptBoot.so). The controller is a device these machines lack: one folder plays it,
 * named by the environment variable BOOTSERVER_CONTROLLER. In it, controller.ini holds what the
 * controller knows about itself and the state it keeps (selected system, network settings, last
 * restart); hd0a/ is the controller disk with one folder per installed system (a folder holding
 * system_manifest.xml) and the inbox; every other top-level folder is a removable device.
 * Every answer is computed from that folder; no network connection is ever opened.
 * Exports are the entry points the program imports, with the layouts it marshals.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <fnmatch.h>
#include <ftw.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <time.h>
#include <unistd.h>

typedef uint16_t wch;
typedef int32_t HR;

#define S_OK 0
#define S_FALSE 1
#define E_ABORT ((HR)0x80004004u)
#define ROB_E_CONNECT ((HR)0xC0040402u)
#define ROB_E_REMOTE_FILE_NOT_FOUND ((HR)0xC0040603u)
#define ROB_E_GENERAL_FILE_ERROR ((HR)0xC0040604u)
#define ROB_E_INVALIDPATH ((HR)0xC0040606u)
#define SYS_CTRL_E_NO_DATA ((HR)0xC0048405u)
#define SYS_CTRL_E_REJECT ((HR)0xC0048407u)
#define SYS_CTRL_E_UAS_REJECT ((HR)0xC0048415u)
#define SYS_CTRL_E_DIR_NOT_EXIST ((HR)0xC004A007u)
#define SYS_CTRL_E_FAIL ((HR)0xC004FFFEu)

#define PATHMAX 4096
#define DISK "hd0a"

typedef struct { wch *Name; int32_t Type; int32_t Attributes; } RobFileInfo;
typedef struct { int32_t Year, Month, Day, Hour, Minute, Second, MilliSecond; } RobSystemTime;
typedef struct {
    wch *Name; int32_t Type; int32_t Attributes;
    RobSystemTime CreationTime, LastAccessTime, LastWriteTime; int64_t Size;
} RobFileInfoEx;

static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t cv = PTHREAD_COND_INITIALIZER;
static char last_error[1024];
static char cur_user[256];
static char verified_user[256];
static uint32_t next_cid = 1000;
static int next_handle = 1;
static int transfers, aborting;

/* ---------- strings ---------- */

static char *u8(const wch *s)
{
    size_t n = 0, o = 0;
    if (!s) return strdup("");
    while (s[n]) n++;
    char *r = malloc(n * 3 + 1);
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) r[o++] = (char)c;
        else if (c < 0x800) { r[o++] = 0xC0 | (c >> 6); r[o++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { r[o++] = 0xE0 | (c >> 12); r[o++] = 0x80 | ((c >> 6) & 0x3F); r[o++] = 0x80 | (c & 0x3F); }
        else { r = realloc(r, n * 3 + o + 5); r[o++] = 0xF0 | (c >> 18); r[o++] = 0x80 | ((c >> 12) & 0x3F); r[o++] = 0x80 | ((c >> 6) & 0x3F); r[o++] = 0x80 | (c & 0x3F); }
    }
    r[o] = 0;
    return r;
}

static wch *u16(const char *s, int32_t *len)
{
    size_t n = strlen(s), o = 0;
    wch *r = malloc((n + 1) * sizeof(wch) * 2);
    const unsigned char *p = (const unsigned char *)s;
    while (*p) {
        uint32_t c = *p++;
        if (c >= 0xF0 && p[0] && p[1] && p[2]) { c = ((c & 7) << 18) | ((p[0] & 0x3F) << 12) | ((p[1] & 0x3F) << 6) | (p[2] & 0x3F); p += 3; }
        else if (c >= 0xE0 && p[0] && p[1]) { c = ((c & 0xF) << 12) | ((p[0] & 0x3F) << 6) | (p[1] & 0x3F); p += 2; }
        else if (c >= 0xC0 && p[0]) { c = ((c & 0x1F) << 6) | (p[0] & 0x3F); p += 1; }
        if (c >= 0x10000) { c -= 0x10000; r[o++] = 0xD800 + (c >> 10); r[o++] = 0xDC00 + (c & 0x3FF); }
        else r[o++] = (wch)c;
    }
    r[o] = 0;
    if (len) *len = (int32_t)o;
    return r;
}

static HR fail(HR hr, const char *fmt, const char *detail)
{
    pthread_mutex_lock(&mu);
    snprintf(last_error, sizeof last_error, fmt, detail ? detail : "");
    pthread_mutex_unlock(&mu);
    return hr;
}

/* ---------- the controller folder and its settings file ---------- */

static const char *root(void)
{
    const char *r = getenv("BOOTSERVER_CONTROLLER");
    return r && *r ? r : NULL;
}

static void settings_path(char *out)
{
    snprintf(out, PATHMAX, "%s/controller.ini", root());
}

/* The value of the first "key=value" line, or def. */
static char *setting(const char *key, char *out, size_t n, const char *def)
{
    char path[PATHMAX], line[2048];
    size_t kl = strlen(key);
    snprintf(out, n, "%s", def);
    settings_path(path);
    FILE *f = fopen(path, "r");
    if (!f) return out;
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        if (strncmp(line, key, kl) == 0 && line[kl] == '=') { snprintf(out, n, "%s", line + kl + 1); break; }
    }
    fclose(f);
    return out;
}

/* Replaces the first "key=" line, or appends one. */
static void set_setting(const char *key, const char *value)
{
    char path[PATHMAX], tmp[PATHMAX + 8], line[2048];
    size_t kl = strlen(key);
    int done = 0;
    settings_path(path);
    snprintf(tmp, sizeof tmp, "%s.new", path);
    FILE *in = fopen(path, "r"), *out = fopen(tmp, "w");
    if (!out) { if (in) fclose(in); return; }
    while (in && fgets(line, sizeof line, in)) {
        if (!done && strncmp(line, key, kl) == 0 && line[kl] == '=') { fprintf(out, "%s=%s\n", key, value); done = 1; }
        else fputs(line, out);
    }
    if (!done) fprintf(out, "%s=%s\n", key, value);
    if (in) fclose(in);
    fclose(out);
    rename(tmp, path);
}

/* Finds "user=name;password;grant,grant"; copies the password and grants. */
static int find_user(const char *name, char *pwd, char *grants)
{
    char path[PATHMAX], line[2048];
    int found = 0;
    settings_path(path);
    FILE *f = fopen(path, "r");
    if (!f) return 0;
    while (!found && fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        if (strncmp(line, "user=", 5)) continue;
        char *n = line + 5, *p = strchr(n, ';'), *g = NULL;
        if (p) { *p++ = 0; g = strchr(p, ';'); if (g) *g++ = 0; }
        if (strcmp(n, name) == 0) {
            found = 1;
            if (pwd) strcpy(pwd, p ? p : "");
            if (grants) strcpy(grants, g ? g : "");
        }
    }
    fclose(f);
    return found;
}

/* ---------- paths ---------- */

static void env_var(const char *name, char *out)
{
    char sel[256];
    setting("selected", sel, sizeof sel, "");
    out[0] = 0;
    if (!strcasecmp(name, "HOME")) sprintf(out, *sel ? "/" DISK "/%s/HOME" : "/" DISK, sel);
    else if (!strcasecmp(name, "SYSTEM")) sprintf(out, *sel ? "/" DISK "/%s" : "/" DISK, sel);
    else if (!strcasecmp(name, "INTERNAL")) strcpy(out, "/" DISK "/INTERNAL");
    else if (!strcasecmp(name, "TEMP")) strcpy(out, "/" DISK "/temp");
}

/* Replaces "(NAME$)" and "$(NAME)"; returns 0 when a variable is unknown. */
static int expand(const char *in, char *out, size_t n)
{
    size_t o = 0;
    while (*in && o + 1 < n) {
        const char *end = NULL, *start = NULL;
        if (in[0] == '(' && (end = strstr(in, "$)"))) start = in + 1;
        else if (in[0] == '$' && in[1] == '(' && (end = strchr(in, ')'))) start = in + 2;
        if (start && end - start < 64) {
            char name[64], val[PATHMAX];
            memcpy(name, start, end - start);
            name[end - start] = 0;
            env_var(name, val);
            if (!*val) return 0;
            o += snprintf(out + o, n - o, "%s", val);
            in = end + (in[0] == '(' ? 2 : 1);
        } else out[o++] = *in++;
    }
    out[o < n ? o : n - 1] = 0;
    return 1;
}

/* Maps a controller path ("\hd0a\x", "ctrl:/HD0A//x/", "(HOME$)/x") to a host path under the
 * controller folder; each existing component is matched without regard to case. */
static HR map_path8(const char *remote, char *out)
{
    char exp[PATHMAX];
    const char *p = remote;
    if (!root()) return fail(ROB_E_CONNECT, "BOOTSERVER_CONTROLLER is not set%s", "");
    if (!strncasecmp(p, "ctrl:", 5)) p += 5;
    if (!expand(p, exp, sizeof exp)) return fail(ROB_E_INVALIDPATH, "Unknown variable in path", NULL);
    for (char *c = exp; *c; c++) if (*c == '\\') *c = '/';
    if (exp[0] != '/') return fail(ROB_E_INVALIDPATH, "Invalid path '%s'", exp);
    size_t o = snprintf(out, PATHMAX, "%s", root());
    char *save = NULL;
    for (char *comp = strtok_r(exp, "/", &save); comp; comp = strtok_r(NULL, "/", &save)) {
        if (!strcmp(comp, ".")) continue;
        if (!strcmp(comp, "..")) return fail(ROB_E_INVALIDPATH, "Invalid path component '%s'", comp);
        char name[NAME_MAX + 1];
        snprintf(name, sizeof name, "%s", comp);
        DIR *d = opendir(out);
        if (d) {
            struct dirent *e;
            int exact = 0;
            while ((e = readdir(d))) {
                if (!strcmp(e->d_name, comp)) { exact = 1; break; }
                if (!strcasecmp(e->d_name, comp)) snprintf(name, sizeof name, "%s", e->d_name);
            }
            if (exact) snprintf(name, sizeof name, "%s", comp);
            closedir(d);
        }
        o += snprintf(out + o, PATHMAX - o, "/%s", name);
    }
    return S_OK;
}

static HR map_path(const wch *remote, char *out)
{
    char *s = u8(remote);
    HR hr = map_path8(s, out);
    free(s);
    return hr;
}

static int is_dir(const char *p) { struct stat st; return stat(p, &st) == 0 && S_ISDIR(st.st_mode); }
static int is_file(const char *p) { struct stat st; return stat(p, &st) == 0 && S_ISREG(st.st_mode); }

static void make_parents(const char *path)
{
    char tmp[PATHMAX];
    snprintf(tmp, sizeof tmp, "%s", path);
    for (char *c = tmp + 1; *c; c++)
        if (*c == '/') { *c = 0; mkdir(tmp, 0777); *c = '/'; }
}

/* ---------- copies ---------- */

static HR copy_file(const char *src, const char *dst)
{
    char delay[32];
    /* copy.delay.ms: how long the controller link takes for one file; Abort ends the wait */
    int ms = atoi(setting("copy.delay.ms", delay, sizeof delay, "0"));
    for (int waited = 0; !aborting && waited < ms; waited += 10) usleep(10000);
    if (aborting) return fail(E_ABORT, "Transfer aborted%s", "");
    FILE *in = fopen(src, "rb");
    if (!in) return fail(ROB_E_REMOTE_FILE_NOT_FOUND, "File not found '%s'", src);
    make_parents(dst);
    FILE *out = fopen(dst, "wb");
    if (!out) { fclose(in); return fail(ROB_E_GENERAL_FILE_ERROR, "Cannot write '%s'", dst); }
    char buf[65536];
    size_t n;
    HR hr = S_OK;
    while ((n = fread(buf, 1, sizeof buf, in)) > 0)
        if (fwrite(buf, 1, n, out) != n) { hr = fail(ROB_E_GENERAL_FILE_ERROR, "Cannot write '%s'", dst); break; }
    fclose(in);
    fclose(out);
    return hr;
}

/* Copies the contents of src into dst, creating and merging folders. */
static HR copy_tree(const char *src, const char *dst)
{
    DIR *d = opendir(src);
    if (!d) return fail(SYS_CTRL_E_DIR_NOT_EXIST, "Directory not found '%s'", src);
    make_parents(dst);
    mkdir(dst, 0777);
    struct dirent *e;
    HR hr = S_OK;
    while (hr >= 0 && (e = readdir(d))) {
        if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, "..")) continue;
        char s[PATHMAX], t[PATHMAX];
        snprintf(s, sizeof s, "%s/%s", src, e->d_name);
        snprintf(t, sizeof t, "%s/%s", dst, e->d_name);
        hr = is_dir(s) ? copy_tree(s, t) : copy_file(s, t);
    }
    closedir(d);
    return hr;
}

/* Runs one transfer; Abort stops every transfer in progress. */
static HR transfer(HR (*copy)(const char *, const char *), const char *src, const char *dst)
{
    pthread_mutex_lock(&mu);
    transfers++;
    pthread_mutex_unlock(&mu);
    HR hr = copy(src, dst);
    pthread_mutex_lock(&mu);
    if (--transfers == 0) aborting = 0;
    pthread_mutex_unlock(&mu);
    return hr;
}

static int remove_entry(const char *p, const struct stat *st, int flag, struct FTW *ftw)
{
    (void)st; (void)flag; (void)ftw;
    return remove(p);
}

static int64_t used_bytes;
static int add_size(const char *p, const struct stat *st, int flag, struct FTW *ftw)
{
    (void)p; (void)ftw;
    if (flag == FTW_F) used_bytes += st->st_size;
    return 0;
}

/* ---------- the controller's systems ---------- */

static void disk_path(char *out, const char *sub)
{
    snprintf(out, PATHMAX, "%s/" DISK "%s%s", root(), *sub ? "/" : "", sub);
}

static int is_system(const char *name)
{
    char p[PATHMAX], inbox[PATHMAX], m[PATHMAX + 32];
    if (!*name || name[0] == '.') return 0;
    setting("inbox", inbox, sizeof inbox, "/" DISK "/inbox");
    if (!strcasecmp(name, strrchr(inbox, '/') + 1)) return 0;
    disk_path(p, name);
    snprintf(m, sizeof m, "%s/system_manifest.xml", p);
    return is_file(m);
}

static int cmp_str(const void *a, const void *b) { return strcmp(*(char *const *)a, *(char *const *)b); }

/* Sorted names of the system folders on the disk; returns the count. */
static int list_systems(char **names, int max)
{
    char p[PATHMAX];
    int n = 0;
    disk_path(p, "");
    DIR *d = opendir(p);
    if (!d) return 0;
    struct dirent *e;
    while ((e = readdir(d)) && n < max)
        if (is_system(e->d_name)) names[n++] = strdup(e->d_name);
    closedir(d);
    qsort(names, n, sizeof *names, cmp_str);
    return n;
}

/* Reads attribute attr of the first element tag in an XML file. */
static int xml_attr(const char *file, const char *tag, const char *attr, char *out, size_t n)
{
    char buf[65536], pat[128];
    FILE *f = fopen(file, "r");
    if (!f) return 0;
    size_t len = fread(buf, 1, sizeof buf - 1, f);
    fclose(f);
    buf[len] = 0;
    snprintf(pat, sizeof pat, "<%s ", tag);
    char *el = strstr(buf, pat);
    if (!el) return 0;
    char *gt = strchr(el, '>');
    snprintf(pat, sizeof pat, " %s=\"", attr);
    char *a = strstr(el, pat);
    if (!a || (gt && a > gt)) return 0;
    a += strlen(pat);
    char *q = strchr(a, '"');
    if (!q) return 0;
    snprintf(out, n, "%.*s", (int)(q - a), a);
    return 1;
}

static void release_xml(char *out, size_t n, const char *major, const char *minor, const char *build,
                        const char *rev, const char *subrev, const char *name)
{
    snprintf(out, n, "<Release><Major>%s</Major><Minor>%s</Minor><Build>%s</Build><Revision>%s</Revision>"
             "<SubRevision>%s</SubRevision><VersionName>%s</VersionName></Release>", major, minor, build, rev, subrev, name);
}

static void controller_release(char *out, size_t n)
{
    char a[32], b[32], c[32], d[32], e[32], name[256];
    release_xml(out, n, setting("release.major", a, sizeof a, "0"), setting("release.minor", b, sizeof b, "0"),
                setting("release.build", c, sizeof c, "0"), setting("release.revision", d, sizeof d, "0"),
                setting("release.subrevision", e, sizeof e, "0"), setting("release.name", name, sizeof name, ""));
}

/* ---------- command arguments: -Key value, values may be quoted ---------- */

static int arg(const char *args, const char *key, char *out, size_t n)
{
    size_t kl = strlen(key);
    out[0] = 0;
    for (const char *p = args; (p = strchr(p, '-')); p++) {
        if ((p != args && p[-1] != ' ') || strncmp(p + 1, key, kl) || (p[1 + kl] != ' ' && p[1 + kl] != 0)) continue;
        const char *v = p + 1 + kl;
        while (*v == ' ') v++;
        size_t l;
        if (*v == '"') { v++; l = strcspn(v, "\""); }
        else if (*v == '-') l = 0;
        else l = strcspn(v, " ");
        snprintf(out, n, "%.*s", (int)l, v);
        return 1;
    }
    return 0;
}

/* ---------- events ---------- */

typedef struct event { uint32_t userdef; char *data; int32_t status; int64_t time; struct event *next; } event;
typedef struct { uint32_t cookie, userdef, id; } subscription;
typedef struct { int used, endwait, nsubs; subscription subs[32]; event *head, *tail; } evclient;
static evclient evc[16];
static uint32_t next_cookie = 1;

static uint32_t net_id(void)
{
    char v[32];
    return (uint32_t)strtoul(setting("netid", v, sizeof v, "1"), NULL, 10);
}

/* Queues one NetScan event for every NetScan subscription; the lock is held. */
static void post_netscan(const char *data)
{
    struct timespec ts;
    clock_gettime(CLOCK_REALTIME, &ts);
    for (int c = 0; c < 16; c++) {
        if (!evc[c].used) continue;
        for (int s = 0; s < evc[c].nsubs; s++) {
            if (evc[c].subs[s].id != 0) continue;
            event *e = calloc(1, sizeof *e);
            e->userdef = evc[c].subs[s].userdef;
            e->data = strdup(data);
            e->time = ((int64_t)ts.tv_sec + 11644473600LL) * 10000000LL + ts.tv_nsec / 100;
            if (evc[c].tail) evc[c].tail->next = e; else evc[c].head = e;
            evc[c].tail = e;
        }
    }
    pthread_cond_broadcast(&cv);
}

/* ---------- the command server's properties ---------- */

static HR get_cmd(const char *prop, const char *args, char *out, size_t n)
{
    char v[PATHMAX], w[PATHMAX], x[256];
    if (!strcmp(prop, "LANAdaptorMethod"))
        snprintf(out, n, "-Method %s", setting("lan.method", v, sizeof v, "NONE"));
    else if (!strcmp(prop, "LANAdaptorInfo"))
        snprintf(out, n, "-Address %s -Submask %s -Gateway %s", setting("lan.address", v, sizeof v, "0.0.0.0"),
                 setting("lan.submask", w, sizeof w, "0.0.0.0"), setting("lan.gateway", x, sizeof x, ""));
    else if (!strcmp(prop, "SystemList")) {
        char *names[256];
        int cnt = list_systems(names, 256);
        size_t o = 0;
        out[0] = 0;
        for (int i = 0; i < cnt; i++) {
            o += snprintf(out + o, n - o, "%s%s", i ? "," : "-Names ", names[i]);
            free(names[i]);
        }
    } else if (!strcmp(prop, "SelectSystem")) {
        if (!is_system(setting("selected", v, sizeof v, ""))) return fail(SYS_CTRL_E_NO_DATA, "No system selected%s", "");
        snprintf(out, n, "-Name %s", v);
    } else if (!strcmp(prop, "VersionName"))
        snprintf(out, n, "-Ver %s", setting("release.name", v, sizeof v, ""));
    else if (!strcmp(prop, "StorageDevice2")) {
        char *names[64];
        int cnt = 0;
        DIR *d = opendir(root());
        struct dirent *e;
        while (d && (e = readdir(d)) && cnt < 64) {
            snprintf(v, sizeof v, "%s/%s", root(), e->d_name);
            if (e->d_name[0] != '.' && is_dir(v)) names[cnt++] = strdup(e->d_name);
        }
        if (d) closedir(d);
        qsort(names, cnt, sizeof *names, cmp_str);
        size_t o = snprintf(out, n, "-Version 2 -Flags 0 -Count %d", cnt);
        for (int i = 0; i < cnt; i++) {
            o += snprintf(out + o, n - o, "\t/%s;%s;1;0;1", names[i], strcmp(names[i], DISK) ? "Removable" : "Fixed");
            free(names[i]);
        }
    } else if (!strcmp(prop, "EnvironmentVar")) {
        env_var(args, v);
        snprintf(out, n, "%s", v);
    } else if (!strcmp(prop, "CtrlName"))
        snprintf(out, n, "-Name \"%s\"", setting("name", v, sizeof v, ""));
    else if (!strcmp(prop, "CtrlID"))
        snprintf(out, n, "-Id \"%s\"", setting("id", v, sizeof v, ""));
    else if (!strcmp(prop, "InboxPath"))
        snprintf(out, n, "-Path %s", setting("inbox", v, sizeof v, "/" DISK "/inbox"));
    else if (!strcmp(prop, "InboxVersion"))
        snprintf(out, n, "-Version %s", setting("bootapp.version", v, sizeof v, "1.0.0"));
    else if (!strcmp(prop, "InboxState") || !strcmp(prop, "InboxIsBusy")) {
        HR hr = map_path8(setting("inbox", x, sizeof x, "/" DISK "/inbox"), v);
        if (hr < 0) return hr;
        int items = 0;
        DIR *d = opendir(v);
        struct dirent *e;
        while (d && (e = readdir(d))) items += e->d_name[0] != '.';
        if (d) closedir(d);
        if (!strcmp(prop, "InboxState")) snprintf(out, n, "-State %s", items ? "FULL" : "EMPTY");
        else snprintf(out, n, "-Busy %s", transfers ? "true" : "false");
    } else if (!strcmp(prop, "VersionInfo"))
        controller_release(out, n);
    else if (!strcmp(prop, "SystemInfo")) {
        arg(args, "SystemName", x, sizeof x);
        if (!is_system(x)) return fail(SYS_CTRL_E_REJECT, "Unknown system '%s'", x);
        disk_path(v, x);
        strcat(v, "/system_manifest.xml");
        if (xml_attr(v, "Product", "Version", w, sizeof w)) {
            int a = 0, b = 0, c = 0;
            char sa[16], sb[16], sc[16];
            sscanf(w, "%d.%d.%d", &a, &b, &c);
            sprintf(sa, "%d", a); sprintf(sb, "%d", b); sprintf(sc, "%d", c);
            release_xml(out, n, sa, sb, sc, "0", "0", w);
        } else controller_release(out, n);
    } else if (!strcmp(prop, "DiskSpace")) {
        struct statvfs vs;
        if (statvfs(root(), &vs)) return fail(ROB_E_GENERAL_FILE_ERROR, "Cannot read disk '%s'", root());
        int64_t free_bytes = (int64_t)vs.f_bavail * vs.f_frsize;
        /* disk.capacity: the size of the controller disk, when it is smaller than the host's */
        int64_t cap = atoll(setting("disk.capacity", v, sizeof v, "0"));
        if (cap > 0) {
            disk_path(v, "");
            pthread_mutex_lock(&mu);
            used_bytes = 0;
            nftw(v, add_size, 16, FTW_PHYS);
            if (cap - used_bytes < free_bytes) free_bytes = cap - used_bytes < 0 ? 0 : cap - used_bytes;
            pthread_mutex_unlock(&mu);
        }
        snprintf(out, n, "-Free %lld", (long long)free_bytes);
    } else if (!strcmp(prop, "UserGrants")) {
        char grants[1024];
        size_t o = snprintf(out, n, "<Grants>");
        pthread_mutex_lock(&mu);
        snprintf(x, sizeof x, "%s", cur_user);
        pthread_mutex_unlock(&mu);
        if (*x && find_user(x, NULL, grants)) {
            char *save = NULL;
            for (char *g = strtok_r(grants, ",", &save); g; g = strtok_r(NULL, ",", &save))
                o += snprintf(out + o, n - o, "<Grant name=\"%s\"/>", g);
        }
        snprintf(out + o, n - o, "</Grants>");
    } else if (!strcmp(prop, "UASUsers")) {
        char path[PATHMAX], line[2048];
        size_t o = snprintf(out, n, "<Users>");
        settings_path(path);
        FILE *f = fopen(path, "r");
        while (f && fgets(line, sizeof line, f))
            if (!strncmp(line, "user=", 5)) o += snprintf(out + o, n - o, "<User name=\"%.*s\"/>", (int)strcspn(line + 5, ";\r\n"), line + 5);
        if (f) fclose(f);
        snprintf(out + o, n - o, "</Users>");
    } else return fail(SYS_CTRL_E_REJECT, "Unknown property '%s'", prop);
    return S_OK;
}

static HR set_cmd(const char *prop, const char *args, char *out, size_t n)
{
    char v[PATHMAX], w[PATHMAX], x[PATHMAX];
    if (!strcmp(prop, "LANAdaptorMethod")) {
        arg(args, "Method", v, sizeof v);
        if (strcmp(v, "NONE") && strcmp(v, "DHCP")) return fail(SYS_CTRL_E_REJECT, "Invalid method '%s'", v);
        set_setting("lan.method", v);
    } else if (!strcmp(prop, "LANAdaptor")) {
        arg(args, "Method", v, sizeof v);
        if (strcmp(v, "FIXIP")) return fail(SYS_CTRL_E_REJECT, "Invalid method '%s'", v);
        set_setting("lan.method", v);
        arg(args, "Address", v, sizeof v);
        set_setting("lan.address", v);
        arg(args, "Submask", v, sizeof v);
        set_setting("lan.submask", v);
        arg(args, "Gateway", v, sizeof v);
        set_setting("lan.gateway", v);
    } else if (!strcmp(prop, "SelectSystem")) {
        arg(args, "Name", v, sizeof v);
        if (!is_system(v)) return fail(SYS_CTRL_E_REJECT, "Unknown system '%s'", v);
        set_setting("selected", v);
    } else if (!strcmp(prop, "DeselectSystem"))
        set_setting("selected", "");
    else if (!strcmp(prop, "RemoveSystem")) {
        arg(args, "Name", v, sizeof v);
        if (!is_system(v)) return fail(SYS_CTRL_E_REJECT, "Unknown system '%s'", v);
        disk_path(w, v);
        nftw(w, remove_entry, 16, FTW_DEPTH | FTW_PHYS);
        if (!strcmp(setting("selected", x, sizeof x, ""), v)) set_setting("selected", "");
    } else if (!strcmp(prop, "CtrlName")) {
        arg(args, "Name", v, sizeof v);
        set_setting("name", v);
    } else if (!strcmp(prop, "Restart")) {
        static const char *modes[] = { "WARM", "COLD", "P_START", "I_START", "X_START", "S_START", "B_START" };
        int ok = 0;
        for (int i = 0; i < 7; i++) ok |= !strcmp(args, modes[i]);
        if (!ok) return fail(SYS_CTRL_E_REJECT, "Invalid restart mode '%s'", args);
        set_setting("restart", args);
        snprintf(v, sizeof v, "%u;2;4", net_id());
        snprintf(w, sizeof w, "%u;1;9", net_id());
        pthread_mutex_lock(&mu);
        post_netscan(v);
        post_netscan(w);
        pthread_mutex_unlock(&mu);
    } else if (!strcmp(prop, "InboxUpgradeBootServer") || !strcmp(prop, "InboxPreInstallCheck")) {
        arg(args, "path", x, sizeof x);
        HR hr = map_path8(x, v);
        if (hr < 0) return hr;
        if (!is_dir(v)) return fail(SYS_CTRL_E_DIR_NOT_EXIST, "Directory not found '%s'", x);
        if (!strcmp(prop, "InboxUpgradeBootServer")) {
            set_setting("bootapp.upgrade", x);
            return S_OK;
        }
        snprintf(w, sizeof w, "%s/system_manifest.xml", v);
        if (!is_file(w)) {
            disk_path(w, "temp/deployment.log");
            make_parents(w);
            FILE *f = fopen(w, "w");
            if (f) { fprintf(f, "Pre-install check failed: no system_manifest.xml in %s\n", x); fclose(f); }
            return fail(SYS_CTRL_E_REJECT, "Pre-install check failed for '%s'", x);
        }
        snprintf(out, n, "-Result OK");
    } else if (!strcmp(prop, "InstallNewSystem")) {
        char name[256], src[PATHMAX + 2];
        arg(args, "system_path", w, sizeof w);
        arg(args, "dp_pkg_root", x, sizeof x);
        snprintf(src, sizeof src, "%s/%s", x, w);
        HR hr = map_path8(src, v);
        if (hr < 0) return hr;
        snprintf(x, sizeof x, "%s/system_manifest.xml", v);
        if (!xml_attr(x, "System", "name", name, sizeof name)) return fail(SYS_CTRL_E_REJECT, "No system manifest in '%s'", src);
        disk_path(w, name);
        if (is_dir(w)) return fail(SYS_CTRL_E_REJECT, "System '%s' already exists", name);
        hr = transfer(copy_tree, v, w);
        if (hr < 0) return hr;
        snprintf(out, n, "-Result OK");
    } else return fail(SYS_CTRL_E_REJECT, "Unknown property '%s'", prop);
    return S_OK;
}

/* ---------- exports: controller ---------- */

static int32_t new_handle(void)
{
    pthread_mutex_lock(&mu);
    int32_t h = next_handle++;
    pthread_mutex_unlock(&mu);
    return h;
}

HR AdaptControllerConnect(const wch *url, int32_t *client, uint32_t *netId, int32_t *ctrlType, int32_t *bootLevel)
{
    (void)url;
    if (!root() || !is_dir(root())) return fail(ROB_E_CONNECT, "No controller folder: set BOOTSERVER_CONTROLLER%s", "");
    *client = new_handle();
    *netId = net_id();
    *ctrlType = 1; /* RC */
    *bootLevel = 2; /* Bootserver */
    return S_OK;
}

void AdaptControllerDisconnect(int32_t client) { (void)client; }
void FreeString(void *s) { free(s); }
void FreeObject(void *o) { free(o); }

HR RegisterClient(int32_t client, const wch *user, const wch *pwd, uint32_t *cid)
{
    (void)client;
    char *u = u8(user), *p = u8(pwd), stored[256];
    HR hr = S_OK;
    if (!root() || !find_user(u, stored, NULL) || strcmp(stored, p)) hr = fail(SYS_CTRL_E_UAS_REJECT, "Logon refused for user '%s'", u);
    else {
        pthread_mutex_lock(&mu);
        *cid = next_cid++;
        snprintf(verified_user, sizeof verified_user, "%s", u);
        pthread_mutex_unlock(&mu);
    }
    free(u);
    free(p);
    return hr;
}

HR GetSystemId(int32_t client, wch **id)
{
    (void)client;
    char v[256];
    *id = u16(setting("id", v, sizeof v, ""), NULL);
    return S_OK;
}

void RobAPI_IsUpAndRunning(const wch *url, uint32_t cid) { (void)url; (void)cid; }

HR Logon(int32_t client, const wch *user)
{
    (void)client;
    char *u = u8(user);
    HR hr = S_OK;
    pthread_mutex_lock(&mu);
    if (*u && strcmp(u, verified_user)) hr = SYS_CTRL_E_UAS_REJECT;
    else snprintf(cur_user, sizeof cur_user, "%s", u);
    pthread_mutex_unlock(&mu);
    if (hr < 0) fail(hr, "User '%s' is not registered", u);
    free(u);
    return hr;
}

HR Logoff(int32_t client)
{
    (void)client;
    pthread_mutex_lock(&mu);
    cur_user[0] = 0;
    verified_user[0] = 0;
    pthread_mutex_unlock(&mu);
    return S_OK;
}

static HR last_error_text(wch **txt)
{
    pthread_mutex_lock(&mu);
    *txt = u16(last_error, NULL);
    pthread_mutex_unlock(&mu);
    return S_OK;
}

HR AdaptControllerGetLastErrorInfo(int32_t client, wch **txt) { (void)client; return last_error_text(txt); }
HR AdaptControllerGetLastErrorInfoGeneral(wch **txt) { return last_error_text(txt); }

/* ---------- exports: command server ---------- */

HR AdaptCmdConnect(const wch *url, uint32_t clientId, int32_t *client)
{
    (void)url; (void)clientId;
    if (!root()) return fail(ROB_E_CONNECT, "No controller folder: set BOOTSERVER_CONTROLLER%s", "");
    *client = new_handle();
    return S_OK;
}

void AdaptCmdDisconnect(int32_t client) { (void)client; }

HR Send(int32_t client, const wch *cmd, const wch *url, const wch *prop, const wch *args, wch **result)
{
    (void)client; (void)url;
    char *c = u8(cmd), *p = u8(prop), *a = u8(args);
    size_t n = 1 << 16;
    char *out = calloc(1, n);
    HR hr;
    if (result) *result = NULL;
    if (!root()) hr = fail(ROB_E_CONNECT, "No controller folder%s", "");
    else if (!strcmp(c, "Get")) hr = get_cmd(p, a, out, n);
    else if (!strcmp(c, "Set")) hr = set_cmd(p, a, out, n);
    else hr = fail(SYS_CTRL_E_REJECT, "Unknown command '%s'", c);
    if (hr >= 0 && *out && result) *result = u16(out, NULL);
    free(c); free(p); free(a); free(out);
    return hr;
}

HR AdaptCmdSetTimeout(int32_t client, int32_t ms) { (void)client; (void)ms; return S_OK; }
HR AdaptCmdGetLastErrorInfo(int32_t client, wch **txt) { (void)client; return last_error_text(txt); }
HR AdaptCmdGetLastErrorInfoGeneral(wch **txt) { return last_error_text(txt); }

/* ---------- exports: file system ---------- */

HR AdaptFileSystemConnect(const wch *url, uint32_t clientId, int32_t *client)
{
    (void)url; (void)clientId;
    if (!root()) return fail(ROB_E_CONNECT, "No controller folder%s", "");
    *client = new_handle();
    return S_OK;
}

void AdaptFileSystemDisconnect(int32_t client) { (void)client; }

HR AbortX(void)
{
    pthread_mutex_lock(&mu);
    if (transfers) aborting = 1;
    pthread_mutex_unlock(&mu);
    return S_OK;
}

HR Abort(int32_t client) { (void)client; return AbortX(); }

HR GetCurrentRemoteDirectory(int32_t client, wch **path)
{
    (void)client;
    char v[PATHMAX];
    env_var("HOME", v);
    *path = u16(v, NULL);
    return S_OK;
}

HR CreateDir(int32_t client, const wch *path)
{
    (void)client;
    char p[PATHMAX], parent[PATHMAX];
    HR hr = map_path(path, p);
    if (hr < 0) return hr;
    snprintf(parent, sizeof parent, "%s", p);
    *strrchr(parent, '/') = 0;
    if (!is_dir(parent)) return fail(ROB_E_REMOTE_FILE_NOT_FOUND, "Directory not found '%s'", parent);
    if (mkdir(p, 0777) && errno != EEXIST) return fail(ROB_E_GENERAL_FILE_ERROR, "Cannot create '%s'", p);
    return S_OK;
}

HR RemoveDir(int32_t client, const wch *path, int32_t recursive)
{
    (void)client;
    char p[PATHMAX];
    HR hr = map_path(path, p);
    if (hr < 0) return hr;
    if (!is_dir(p)) return fail(ROB_E_REMOTE_FILE_NOT_FOUND, "Directory not found '%s'", p);
    if (recursive ? nftw(p, remove_entry, 16, FTW_DEPTH | FTW_PHYS) : rmdir(p))
        return fail(ROB_E_GENERAL_FILE_ERROR, "Cannot remove '%s'", p);
    return S_OK;
}

HR DelFile(int32_t client, const wch *path)
{
    (void)client;
    char p[PATHMAX];
    HR hr = map_path(path, p);
    if (hr < 0) return hr;
    if (!is_file(p)) return fail(ROB_E_REMOTE_FILE_NOT_FOUND, "File not found '%s'", p);
    return unlink(p) ? fail(ROB_E_GENERAL_FILE_ERROR, "Cannot delete '%s'", p) : S_OK;
}

HR Rename(int32_t client, const wch *src, const wch *dst)
{
    (void)client;
    char s[PATHMAX], d[PATHMAX];
    HR hr = map_path(src, s);
    if (hr < 0 || (hr = map_path(dst, d)) < 0) return hr;
    if (access(s, F_OK)) return fail(ROB_E_REMOTE_FILE_NOT_FOUND, "Not found '%s'", s);
    return rename(s, d) ? fail(ROB_E_GENERAL_FILE_ERROR, "Cannot rename '%s'", s) : S_OK;
}

HR CopyFileExx(int32_t client, const wch *src, const wch *dst)
{
    (void)client;
    char s[PATHMAX], d[PATHMAX];
    HR hr = map_path(src, s);
    if (hr < 0 || (hr = map_path(dst, d)) < 0) return hr;
    return transfer(copy_file, s, d);
}

HR CopyDirectoryEx(int32_t client, const wch *src, const wch *dst)
{
    (void)client;
    char s[PATHMAX], d[PATHMAX];
    HR hr = map_path(src, s);
    if (hr < 0 || (hr = map_path(dst, d)) < 0) return hr;
    return transfer(copy_tree, s, d);
}

/* Local (pendant) paths are host paths, used as they are. */
static HR local_remote(HR (*copy)(const char *, const char *), const wch *local, const wch *remote, int put)
{
    char r[PATHMAX], *l = u8(local);
    HR hr = map_path(remote, r);
    if (hr >= 0) hr = put ? transfer(copy, l, r) : transfer(copy, r, l);
    free(l);
    return hr;
}

HR PutFile(int32_t client, const wch *local, const wch *remote) { (void)client; return local_remote(copy_file, local, remote, 1); }
HR GetFile(int32_t client, const wch *remote, const wch *local) { (void)client; return local_remote(copy_file, local, remote, 0); }
HR PutDirectory(int32_t client, const wch *local, const wch *remote) { (void)client; return local_remote(copy_tree, local, remote, 1); }
HR GetDirectory(int32_t client, const wch *remote, const wch *local) { (void)client; return local_remote(copy_tree, local, remote, 0); }

static void file_time(time_t t, RobSystemTime *st)
{
    struct tm tm;
    gmtime_r(&t, &tm);
    st->Year = tm.tm_year + 1900; st->Month = tm.tm_mon + 1; st->Day = tm.tm_mday;
    st->Hour = tm.tm_hour; st->Minute = tm.tm_min; st->Second = tm.tm_sec; st->MilliSecond = 0;
}

static void fill_info(const char *path, const char *name, RobFileInfoEx *info, int details)
{
    struct stat st;
    stat(path, &st);
    info->Name = u16(name, NULL);
    info->Type = S_ISDIR(st.st_mode) ? 2 : 1;
    info->Attributes = S_ISDIR(st.st_mode) ? 0x10 : 0x20;
    if (!details) return;
    file_time(st.st_ctime, &info->CreationTime);
    file_time(st.st_atime, &info->LastAccessTime);
    file_time(st.st_mtime, &info->LastWriteTime);
    info->Size = st.st_size;
}

/* Lists the entries of the filter's folder that match its last part ("*" and "?" allowed);
 * a trailing '/' lists everything. */
static HR search(const wch *filter, void **items, int32_t *count, int32_t *itemSize, int details)
{
    char p[PATHMAX], *raw = u8(filter);
    size_t rl = strlen(raw);
    int all = rl == 0 || raw[rl - 1] == '/' || raw[rl - 1] == '\\';
    free(raw);
    *items = NULL;
    *count = 0;
    *itemSize = details ? sizeof(RobFileInfoEx) : sizeof(RobFileInfo);
    HR hr = map_path(filter, p);
    if (hr < 0) return hr;
    char pattern[NAME_MAX + 1] = "*";
    if (!all) {
        char *slash = strrchr(p, '/');
        snprintf(pattern, sizeof pattern, "%s", slash + 1);
        *slash = 0;
    }
    DIR *d = opendir(p);
    if (!d) return fail(ROB_E_REMOTE_FILE_NOT_FOUND, "Directory not found '%s'", p);
    int cap = 16, n = 0;
    char *buf = malloc(cap * *itemSize);
    struct dirent *e;
    while ((e = readdir(d))) {
        if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, "..") || fnmatch(pattern, e->d_name, FNM_CASEFOLD)) continue;
        if (n == cap) buf = realloc(buf, (cap *= 2) * *itemSize);
        char full[PATHMAX + NAME_MAX + 2];
        snprintf(full, sizeof full, "%s/%s", p, e->d_name);
        RobFileInfoEx info;
        memset(&info, 0, sizeof info);
        fill_info(full, e->d_name, &info, details);
        memcpy(buf + n * *itemSize, &info, *itemSize);
        n++;
    }
    closedir(d);
    if (n) *items = buf; else free(buf);
    *count = n;
    return S_OK;
}

HR Search(int32_t client, const wch *filter, RobFileInfo **items, int32_t *count, int32_t *itemSize)
{
    (void)client;
    return search(filter, (void **)items, count, itemSize, 0);
}

HR SearchWithDetails(int32_t client, const wch *filter, RobFileInfoEx **items, int32_t *count, int32_t *itemSize)
{
    (void)client;
    return search(filter, (void **)items, count, itemSize, 1);
}

void FreeArray(void *items, int32_t count)
{
    for (int i = 0; i < count; i++) free(((RobFileInfo *)items)[i].Name);
    free(items);
}

void FreeInfoArray(void *items, int32_t count)
{
    for (int i = 0; i < count; i++) free(((RobFileInfoEx *)items)[i].Name);
    free(items);
}

HR GetFileInfo(int32_t client, const wch *path, RobFileInfoEx **info, int32_t *size)
{
    (void)client;
    char p[PATHMAX];
    HR hr = map_path(path, p);
    if (hr < 0) return hr;
    if (access(p, F_OK)) return fail(ROB_E_REMOTE_FILE_NOT_FOUND, "Not found '%s'", p);
    *info = calloc(1, sizeof **info);
    fill_info(p, strrchr(p, '/') + 1, *info, 1);
    *size = sizeof **info;
    return S_OK;
}

void FreeInfoStructure(void *info)
{
    if (info) free(((RobFileInfoEx *)info)->Name);
    free(info);
}

HR HandleEnvironmentVariable(int32_t client, const wch *expr, wch **out)
{
    (void)client;
    char *s = u8(expr), v[PATHMAX];
    *out = expand(s, v, sizeof v) ? u16(v, NULL) : NULL;
    free(s);
    return S_OK;
}

HR DirectoryExists(int32_t client, const wch *path, int32_t *exists)
{
    (void)client;
    char p[PATHMAX];
    HR hr = map_path(path, p);
    if (hr < 0) return hr;
    *exists = is_dir(p);
    return *exists ? S_OK : fail(ROB_E_REMOTE_FILE_NOT_FOUND, "Directory not found '%s'", p);
}

HR AdaptFileSystemSetTimeout(int32_t client, uint32_t ms) { (void)client; (void)ms; return S_OK; }
HR AdaptFileSystemGetLastErrorInfo(int32_t client, wch **txt) { (void)client; return last_error_text(txt); }
HR AdaptFileSystemGetLastErrorInfoGeneral(wch **txt) { return last_error_text(txt); }

/* ---------- exports: events ---------- */

HR AdaptEventConnect(const wch *url, uint32_t clientId, int32_t *client)
{
    (void)url; (void)clientId;
    pthread_mutex_lock(&mu);
    for (int c = 0; c < 16; c++)
        if (!evc[c].used) {
            memset(&evc[c], 0, sizeof evc[c]);
            evc[c].used = 1;
            *client = c + 1;
            pthread_mutex_unlock(&mu);
            return S_OK;
        }
    pthread_mutex_unlock(&mu);
    return fail(ROB_E_CONNECT, "Too many event clients%s", "");
}

static evclient *ev_client(int32_t client)
{
    return client >= 1 && client <= 16 && evc[client - 1].used ? &evc[client - 1] : NULL;
}

void AdaptEventDisconnect(int32_t client)
{
    pthread_mutex_lock(&mu);
    evclient *c = ev_client(client);
    if (c) {
        while (c->head) { event *e = c->head; c->head = e->next; free(e->data); free(e); }
        c->used = 0;
        pthread_cond_broadcast(&cv);
    }
    pthread_mutex_unlock(&mu);
}

static HR subscribe(int32_t client, uint32_t userdef, uint32_t id, uint32_t *cookie)
{
    pthread_mutex_lock(&mu);
    evclient *c = ev_client(client);
    HR hr = S_OK;
    if (!c) hr = ROB_E_CONNECT;
    else {
        int s = 0;
        while (s < c->nsubs && c->subs[s].userdef != userdef) s++;
        if (s == c->nsubs) {
            if (s == 32) hr = SYS_CTRL_E_FAIL;
            else { c->subs[s].userdef = userdef; c->subs[s].id = id; c->subs[s].cookie = next_cookie++; c->nsubs++; }
        }
        if (hr >= 0) *cookie = c->subs[s].cookie;
    }
    pthread_mutex_unlock(&mu);
    return hr < 0 ? fail(hr, "Subscription refused%s", "") : hr;
}

HR SubscribeNet(int32_t client, uint32_t polltime, uint32_t userdef, uint32_t id, uint32_t *cookie)
{
    (void)polltime;
    return subscribe(client, userdef, id, cookie);
}

HR SubscribeNetscan(int32_t client, uint32_t polltime, uint32_t userdef, uint32_t *cookie)
{
    (void)polltime;
    return subscribe(client, userdef, 0, cookie);
}

/* Data subscriptions: the controller has no data that changes without a command. */
HR Subscribe(int32_t client, const wch *url, const wch *prop, const wch *arg, uint32_t poll, int32_t bData,
             uint32_t userdef, uint32_t *cookie)
{
    (void)url; (void)prop; (void)arg; (void)poll; (void)bData;
    return subscribe(client, userdef, 0xFFFFFFFFu, cookie);
}

HR SubscribeEx(int32_t client, const wch *url, const wch *prop, const wch *arg, uint32_t poll, int32_t bData,
               uint32_t userdef, int32_t filter, uint32_t *cookie)
{
    (void)filter;
    return Subscribe(client, url, prop, arg, poll, bData, userdef, cookie);
}

void Unsubscribe(int32_t client, uint32_t cookie)
{
    pthread_mutex_lock(&mu);
    evclient *c = ev_client(client);
    for (int s = 0; c && s < c->nsubs; s++)
        if (c->subs[s].cookie == cookie) { c->subs[s] = c->subs[--c->nsubs]; break; }
    pthread_mutex_unlock(&mu);
}

void UnsubscribeNetscan(int32_t client, uint32_t cookie) { Unsubscribe(client, cookie); }

HR WaitForEvent(int32_t client, int32_t timeoutMs, uint32_t *userdef, wch **data, int32_t *dataLen,
                int64_t *time, int32_t *status, uint32_t *tick)
{
    struct timespec deadline;
    clock_gettime(CLOCK_REALTIME, &deadline);
    deadline.tv_sec += timeoutMs / 1000;
    deadline.tv_nsec += (long)(timeoutMs % 1000) * 1000000L;
    if (deadline.tv_nsec >= 1000000000L) { deadline.tv_sec++; deadline.tv_nsec -= 1000000000L; }
    *data = NULL;
    pthread_mutex_lock(&mu);
    for (;;) {
        evclient *c = ev_client(client);
        if (!c) { pthread_mutex_unlock(&mu); return E_ABORT; }
        if (c->endwait) { c->endwait = 0; pthread_mutex_unlock(&mu); return E_ABORT; }
        if (c->head) {
            event *e = c->head;
            c->head = e->next;
            if (!c->head) c->tail = NULL;
            pthread_mutex_unlock(&mu);
            *userdef = e->userdef;
            *data = u16(e->data, dataLen);
            *time = e->time;
            *status = e->status;
            *tick = (uint32_t)(e->time / 10000);
            free(e->data);
            free(e);
            return S_OK;
        }
        if (pthread_cond_timedwait(&cv, &mu, &deadline) == ETIMEDOUT) { pthread_mutex_unlock(&mu); return S_FALSE; }
    }
}

void EndWait(int32_t client)
{
    pthread_mutex_lock(&mu);
    evclient *c = ev_client(client);
    if (c) c->endwait = 1;
    pthread_cond_broadcast(&cv);
    pthread_mutex_unlock(&mu);
}

HR AdaptEventGetLastErrorInfo(int32_t client, wch **txt) { (void)client; return last_error_text(txt); }
HR AdaptEventGetLastErrorInfoGeneral(wch **txt) { return last_error_text(txt); }

HR WaitForSync(int32_t client, int32_t ms) { (void)ms; return ev_client(client) ? S_OK : E_ABORT; }

/* ---------- exports: other ---------- */

void ConvertHResToText(int32_t hr, wch **text, int32_t always)
{
    static const struct { HR hr; const char *name; } names[] = {
        { E_ABORT, "E_ABORT" }, { ROB_E_CONNECT, "ROB_E_CONNECT" },
        { ROB_E_REMOTE_FILE_NOT_FOUND, "ROB_E_REMOTE_FILE_NOT_FOUND" }, { ROB_E_GENERAL_FILE_ERROR, "ROB_E_GENERAL_FILE_ERROR" },
        { ROB_E_INVALIDPATH, "ROB_E_INVALIDPATH" }, { SYS_CTRL_E_NO_DATA, "SYS_CTRL_E_NO_DATA" },
        { SYS_CTRL_E_REJECT, "SYS_CTRL_E_REJECT" }, { SYS_CTRL_E_UAS_REJECT, "SYS_CTRL_E_UAS_REJECT" },
        { SYS_CTRL_E_DIR_NOT_EXIST, "SYS_CTRL_E_DIR_NOT_EXIST" }, { SYS_CTRL_E_FAIL, "SYS_CTRL_E_FAIL" },
    };
    char buf[128];
    const char *name = NULL;
    for (size_t i = 0; i < sizeof names / sizeof *names; i++) if (names[i].hr == hr) name = names[i].name;
    if (!name && !always) { *text = NULL; return; }
    snprintf(buf, sizeof buf, "%s (0x%08X)", name ? name : "Controller error", (uint32_t)hr);
    *text = u16(buf, NULL);
}

void AdaptTrace(const wch *msg)
{
    char *s = u8(msg);
    fputs(s, stderr);
    fflush(stderr);
    free(s);
}
