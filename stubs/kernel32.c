/*
 * Stand-in for kernel32, the Windows system library, built as libkernel32.so and loaded through
 * the <dllmap> in BootServer.exe.config. It holds the calls the touch controls and the
 * diagnostics make, doing the real work from this machine: the process list from /proc, the
 * memory figures from /proc/meminfo, the disk figures from statvfs.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/statvfs.h>

typedef struct {
    uint32_t dwSize, cntUsage, th32ProcessID;
    void *th32DefaultHeapID;
    uint32_t th32ModuleID, cntThreads, th32ParentProcessID;
    int32_t pcPriClassBase;
    uint32_t dwFlags;
    char szExeFile[260]; /* MAX_PATH */
} PROCESSENTRY32;

typedef struct {
    int32_t dwLength, dwMemoryLoad;
    uint64_t ullTotalPhys, ullAvailPhys, ullTotalPageFile, ullAvailPageFile, ullTotalVirtual, ullAvailVirtual,
        ullAvailExtendedVirtual;
} MEMORYSTATUSEX;

/* A snapshot is the list of process ids in /proc when it was taken, and a read position. */
typedef struct { int used, count, next; int *pids; } snapshot;
static snapshot snaps[64];

int32_t CreateToolhelp32Snapshot(uint32_t flags, int32_t pid)
{
    (void)flags; (void)pid;
    for (int h = 0; h < 64; h++) {
        if (snaps[h].used) continue;
        snapshot *s = &snaps[h];
        int cap = 256;
        s->pids = malloc(cap * sizeof(int));
        s->count = s->next = 0;
        DIR *d = opendir("/proc");
        struct dirent *e;
        while (d && (e = readdir(d))) {
            int id = atoi(e->d_name);
            if (id <= 0) continue;
            if (s->count == cap) s->pids = realloc(s->pids, (cap *= 2) * sizeof(int));
            s->pids[s->count++] = id;
        }
        if (d) closedir(d);
        s->used = 1;
        return h + 1;
    }
    return -1; /* INVALID_HANDLE_VALUE */
}

/* Fills the entry from /proc/<pid>; returns 0 when the process has gone. */
static int fill(int pid, PROCESSENTRY32 *pe)
{
    char path[64], line[512], cmd[4096];
    snprintf(path, sizeof path, "/proc/%d/stat", pid);
    FILE *f = fopen(path, "r");
    if (!f) return 0;
    int ok = fgets(line, sizeof line, f) != NULL;
    fclose(f);
    char *close = strrchr(line, ')');
    if (!ok || !close) return 0;
    int ppid = 0;
    long threads = 0;
    sscanf(close + 2, "%*c %d %*d %*d %*d %*d %*u %*u %*u %*u %*u %*u %*u %*d %*d %*d %*d %ld", &ppid, &threads);
    memset(pe->szExeFile, 0, sizeof pe->szExeFile);
    snprintf(path, sizeof path, "/proc/%d/cmdline", pid);
    f = fopen(path, "r");
    size_t n = f ? fread(cmd, 1, sizeof cmd - 1, f) : 0;
    if (f) fclose(f);
    cmd[n] = 0;
    const char *name = strrchr(cmd, '/') ? strrchr(cmd, '/') + 1 : cmd;
    if (!*name) { /* kernel threads have no command line: take the name in the stat line */
        char *open = strchr(line, '(');
        *close = 0;
        name = open ? open + 1 : "";
    }
    snprintf(pe->szExeFile, sizeof pe->szExeFile, "%s", name);
    pe->cntUsage = 0;
    pe->th32ProcessID = (uint32_t)pid;
    pe->th32DefaultHeapID = NULL;
    pe->th32ModuleID = 0;
    pe->cntThreads = (uint32_t)threads;
    pe->th32ParentProcessID = (uint32_t)ppid;
    pe->pcPriClassBase = 8;
    pe->dwFlags = 0;
    return 1;
}

int32_t Process32Next(int32_t handle, PROCESSENTRY32 *pe)
{
    if (handle < 1 || handle > 64 || !snaps[handle - 1].used) return 0;
    snapshot *s = &snaps[handle - 1];
    while (s->next < s->count)
        if (fill(s->pids[s->next++], pe)) return 1;
    return 0;
}

int32_t Process32First(int32_t handle, PROCESSENTRY32 *pe)
{
    if (handle < 1 || handle > 64 || !snaps[handle - 1].used) return 0;
    snaps[handle - 1].next = 0;
    return Process32Next(handle, pe);
}

int32_t CloseHandle(int32_t handle)
{
    if (handle < 1 || handle > 64 || !snaps[handle - 1].used) return 0;
    free(snaps[handle - 1].pids);
    snaps[handle - 1].used = 0;
    return 1;
}

static uint64_t meminfo(const char *key)
{
    char line[256];
    uint64_t kb = 0;
    size_t kl = strlen(key);
    FILE *f = fopen("/proc/meminfo", "r");
    while (f && fgets(line, sizeof line, f))
        if (!strncmp(line, key, kl) && line[kl] == ':') { kb = strtoull(line + kl + 1, NULL, 10); break; }
    if (f) fclose(f);
    return kb * 1024;
}

int32_t GlobalMemoryStatusEx(MEMORYSTATUSEX *m)
{
    uint64_t total = meminfo("MemTotal"), avail = meminfo("MemAvailable");
    uint64_t swap = meminfo("SwapTotal"), swapFree = meminfo("SwapFree");
    m->dwMemoryLoad = total ? (int32_t)(100 * (total - avail) / total) : 0;
    m->ullTotalPhys = total;
    m->ullAvailPhys = avail;
    m->ullTotalPageFile = total + swap;
    m->ullAvailPageFile = avail + swapFree;
    m->ullTotalVirtual = 1ULL << 47;
    m->ullAvailVirtual = m->ullTotalVirtual;
    m->ullAvailExtendedVirtual = 0;
    return 1;
}

int32_t GetDiskFreeSpaceEx(const char *dir, uint64_t *freeAvailable, uint64_t *total, uint64_t *totalFree)
{
    struct statvfs vs;
    if (statvfs(dir ? dir : ".", &vs)) return 0;
    *freeAvailable = (uint64_t)vs.f_bavail * vs.f_frsize;
    *total = (uint64_t)vs.f_blocks * vs.f_frsize;
    *totalFree = (uint64_t)vs.f_bfree * vs.f_frsize;
    return 1;
}
