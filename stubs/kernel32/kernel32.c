/*
 * Stand-in for Windows' kernel32.dll, the host's API that src/Util/ProcessHelper.cs calls to list the
 * running processes: CreateToolhelp32Snapshot, Process32First, Process32Next and CloseHandle, listing this
 * machine's processes from /proc with their executable names (/proc/PID/comm), in the PROCESSENTRY32
 * layout that ProcessHelper declares. The build compiles it into the program's folder as kernel32.dll.so.
 */
#include <ctype.h>
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct {
    uint32_t dwSize;
    uint32_t cntUsage;
    uint32_t th32ProcessID;
    intptr_t th32DefaultHeapID;
    uint32_t th32ModuleID;
    uint32_t cntThreads;
    uint32_t th32ParentProcessID;
    int32_t pcPriClassBase;
    uint32_t dwFlags;
    char szExeFile[260];
} PROCESSENTRY32;

typedef struct {
    size_t count;
    size_t next;
    PROCESSENTRY32 *entries;
} Snapshot;

void *CreateToolhelp32Snapshot(uint32_t flags, uint32_t processId)
{
    Snapshot *snapshot = calloc(1, sizeof *snapshot);
    DIR *proc = opendir("/proc");
    size_t capacity = 0;
    struct dirent *dir;

    if (snapshot == NULL || proc == NULL) {
        free(snapshot);
        if (proc != NULL)
            closedir(proc);
        return (void *)(intptr_t)-1;
    }

    while ((dir = readdir(proc)) != NULL) {
        char path[300];
        FILE *comm;
        PROCESSENTRY32 *entry;

        if (!isdigit((unsigned char)dir->d_name[0]))
            continue;
        snprintf(path, sizeof path, "/proc/%s/comm", dir->d_name);
        if ((comm = fopen(path, "r")) == NULL)
            continue;

        if (snapshot->count == capacity) {
            capacity = capacity ? capacity * 2 : 256;
            snapshot->entries = realloc(snapshot->entries, capacity * sizeof *snapshot->entries);
        }
        entry = &snapshot->entries[snapshot->count];
        memset(entry, 0, sizeof *entry);
        if (fgets(entry->szExeFile, sizeof entry->szExeFile, comm) != NULL) {
            entry->szExeFile[strcspn(entry->szExeFile, "\n")] = '\0';
            entry->dwSize = sizeof *entry;
            entry->th32ProcessID = (uint32_t)strtoul(dir->d_name, NULL, 10);
            snapshot->count++;
        }
        fclose(comm);
    }

    closedir(proc);
    return snapshot;
}

static int NextEntry(Snapshot *snapshot, PROCESSENTRY32 *entry)
{
    if (snapshot->next >= snapshot->count)
        return 0;
    *entry = snapshot->entries[snapshot->next++];
    return 1;
}

int Process32First(void *snapshot, PROCESSENTRY32 *entry)
{
    ((Snapshot *)snapshot)->next = 0;
    return NextEntry(snapshot, entry);
}

int Process32Next(void *snapshot, PROCESSENTRY32 *entry)
{
    return NextEntry(snapshot, entry);
}

int CloseHandle(void *handle)
{
    Snapshot *snapshot = handle;
    free(snapshot->entries);
    free(snapshot);
    return 1;
}
