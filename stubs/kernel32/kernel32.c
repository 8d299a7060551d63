/*
 * Stand-in for the Windows API (Kernel32.dll) on Linux, for Mono: the five file-mapping calls
 * that Common.ShareMemory makes, done for real over POSIX shared memory (shm_open/mmap).
 * Common.dll.config maps Kernel32.dll to this library with a dllmap entry.
 *
 * Each named object starts with a header that counts the open handles of all processes; like
 * a Windows mapping, the object is removed (shm_unlink) when its last handle is closed. Unlike
 * Windows, a process that ends without CloseHandle leaves its count behind.
 */
#include <fcntl.h>
#include <pthread.h>
#include <stdatomic.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <unistd.h>

#define HEADER_SIZE 4096 /* one page, so a view of the data stays page aligned */

typedef struct {
    atomic_int handles;
    uint64_t data_size;
} shm_header;

typedef struct {
    int fd;
    char name[256];
    shm_header *header;
} mapping_handle;

/* The views this process mapped, so UnmapViewOfFile knows each one's mapping. */
typedef struct view_entry {
    char *view;
    char *base;
    uint64_t total;
    struct view_entry *next;
} view_entry;

static view_entry *views;
static pthread_mutex_t views_lock = PTHREAD_MUTEX_INITIALIZER;

static void shm_name(const char *name, char *out, size_t size)
{
    snprintf(out, size, "/kernel32-%s", name);
    for (char *p = out + 1; *p; p++) {
        if (*p == '/') {
            *p = '_';
        }
    }
}

static mapping_handle *open_handle(const char *name, int create, uint64_t size)
{
    mapping_handle *h = calloc(1, sizeof(mapping_handle));
    if (h == NULL) {
        return NULL;
    }
    shm_name(name, h->name, sizeof(h->name));
    h->fd = shm_open(h->name, O_RDWR | (create ? O_CREAT : 0), 0600);
    if (h->fd < 0) {
        free(h);
        return NULL;
    }
    struct stat st;
    if (fstat(h->fd, &st) == 0 && st.st_size == 0) {
        if (!create || ftruncate(h->fd, HEADER_SIZE + size) != 0) {
            close(h->fd);
            free(h);
            return NULL;
        }
    }
    h->header = mmap(NULL, HEADER_SIZE, PROT_READ | PROT_WRITE, MAP_SHARED, h->fd, 0);
    if (h->header == MAP_FAILED) {
        close(h->fd);
        free(h);
        return NULL;
    }
    if (create && h->header->data_size == 0) {
        h->header->data_size = size;
    }
    atomic_fetch_add(&h->header->handles, 1);
    return h;
}

void *CreateFileMapping(int hFile, void *lpAttributes, uint32_t flProtect, uint32_t dwMaxSizeHi,
                        uint32_t dwMaxSizeLow, const char *lpName)
{
    (void)hFile;
    (void)lpAttributes;
    (void)flProtect;
    if (lpName == NULL) {
        return NULL;
    }
    return open_handle(lpName, 1, ((uint64_t)dwMaxSizeHi << 32) | dwMaxSizeLow);
}

void *OpenFileMapping(int dwDesiredAccess, int bInheritHandle, const char *lpName)
{
    (void)dwDesiredAccess;
    (void)bInheritHandle;
    if (lpName == NULL) {
        return NULL;
    }
    return open_handle(lpName, 0, 0);
}

void *MapViewOfFile(void *hFileMapping, uint32_t dwDesiredAccess, uint32_t dwFileOffsetHigh,
                    uint32_t dwFileOffsetLow, uint32_t dwNumberOfBytesToMap)
{
    (void)dwDesiredAccess;
    mapping_handle *h = hFileMapping;
    if (h == NULL) {
        return NULL;
    }
    uint64_t offset = ((uint64_t)dwFileOffsetHigh << 32) | dwFileOffsetLow;
    uint64_t length = dwNumberOfBytesToMap ? dwNumberOfBytesToMap : h->header->data_size - offset;
    if (offset + length > h->header->data_size) {
        return NULL;
    }
    view_entry *v = malloc(sizeof(view_entry));
    if (v == NULL) {
        return NULL;
    }
    v->total = HEADER_SIZE + offset + length;
    v->base = mmap(NULL, v->total, PROT_READ | PROT_WRITE, MAP_SHARED, h->fd, 0);
    if (v->base == MAP_FAILED) {
        free(v);
        return NULL;
    }
    v->view = v->base + HEADER_SIZE + offset;
    pthread_mutex_lock(&views_lock);
    v->next = views;
    views = v;
    pthread_mutex_unlock(&views_lock);
    return v->view;
}

int UnmapViewOfFile(void *pvBaseAddress)
{
    pthread_mutex_lock(&views_lock);
    for (view_entry **p = &views; *p; p = &(*p)->next) {
        view_entry *v = *p;
        if (v->view == pvBaseAddress) {
            *p = v->next;
            pthread_mutex_unlock(&views_lock);
            munmap(v->base, v->total);
            free(v);
            return 1;
        }
    }
    pthread_mutex_unlock(&views_lock);
    return 0;
}

int CloseHandle(void *handle)
{
    mapping_handle *h = handle;
    if (h == NULL) {
        return 0;
    }
    if (atomic_fetch_sub(&h->header->handles, 1) == 1) {
        shm_unlink(h->name);
    }
    munmap(h->header, HEADER_SIZE);
    close(h->fd);
    free(h);
    return 1;
}
