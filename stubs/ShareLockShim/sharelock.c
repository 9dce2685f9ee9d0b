/* Stands in for Windows file share modes between processes, which Mono on Linux keeps only
 * inside one process. .NET on Linux holds flock(LOCK_EX) for FileShare.None (as the updater does
 * on desktop-maintenance.lock); with this preloaded into mono, an open of a file so held fails
 * (EAGAIN: a sharing violation), as it would on Windows. Start: LD_PRELOAD=<dir>/libsharelock.so mono ... */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <stdarg.h>
#include <sys/file.h>
#include <unistd.h>

static int checked(int fd) {
    if (fd < 0) return fd;
    if (flock(fd, LOCK_SH | LOCK_NB) == 0) { flock(fd, LOCK_UN); return fd; }
    if (errno != EWOULDBLOCK) return fd;
    close(fd);
    errno = EAGAIN;
    return -1;
}

#define OPEN(name, ...)                                                              \
    int name(__VA_ARGS__, int flags, ...) {                                          \
        static int (*real)();                                                        \
        va_list list; va_start(list, flags); mode_t mode = va_arg(list, mode_t); va_end(list); \
        if (!real) real = (int (*)())dlsym(RTLD_NEXT, #name);                        \
        return checked(real(ARGS, flags, mode));                                      \
    }
#define ARGS path
OPEN(open, const char *path)
OPEN(open64, const char *path)
#undef ARGS
#define ARGS dir, path
OPEN(openat, int dir, const char *path)
OPEN(openat64, int dir, const char *path)
