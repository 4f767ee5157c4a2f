/*
 * Stand-in for the Windows print spooler (winspool.drv) and its printers, so that print_acx's
 * raw printing runs under Mono. It is not a spooler and drives no device:
 *   - the installed printers are the sub-folders of the folder named by WINSPOOL_DIR;
 *   - the default printer is the one named by WINSPOOL_DEFAULT;
 *   - each document is kept as one file, docN.prn, in its printer's folder, holding exactly the
 *     bytes WritePrinter got.
 * Mono loads it for DllImport("winspool.drv") as libwinspool.drv.so, from the assembly's folder
 * or LD_LIBRARY_PATH.  Build: gcc -shared -fPIC -o libwinspool.drv.so winspool.c
 */
#include <errno.h>
#include <fcntl.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

typedef struct { char dir[4096]; int fd; } printer;

/* Puts the folder of the named printer into dir; 0 when there is no such printer. */
static int printer_dir(const char *name, char *dir, size_t size)
{
    const char *spool = getenv("WINSPOOL_DIR");
    struct stat st;

    if (!spool || !name || !*name || strchr(name, '/'))
        return 0;
    snprintf(dir, size, "%s/%s", spool, name);
    return stat(dir, &st) == 0 && S_ISDIR(st.st_mode);
}

int GetDefaultPrinterA(char *buffer, int *size)
{
    const char *name = getenv("WINSPOOL_DEFAULT");
    char dir[4096];
    int need;

    if (!size || !printer_dir(name, dir, sizeof dir))
        return 0;
    need = (int)strlen(name) + 1;
    if (!buffer || *size < need) {
        *size = need;
        return 0;
    }
    memcpy(buffer, name, need);
    *size = need;
    return 1;
}

int OpenPrinterA(const char *name, printer **handle, void *defaults)
{
    printer *p = calloc(1, sizeof *p);

    (void)defaults;
    if (!p || !handle || !printer_dir(name, p->dir, sizeof p->dir)) {
        free(p);
        return 0;
    }
    p->fd = -1;
    *handle = p;
    return 1;
}

/* Returns the job number, 0 on failure. */
int StartDocPrinterA(printer *p, int level, void *doc_info)
{
    char path[4200];
    int job = 0;

    (void)doc_info;
    if (!p || p->fd >= 0 || level != 1)
        return 0;
    do {
        snprintf(path, sizeof path, "%s/doc%d.prn", p->dir, ++job);
        p->fd = open(path, O_WRONLY | O_CREAT | O_EXCL, 0644);
    } while (p->fd < 0 && errno == EEXIST);
    return p->fd < 0 ? 0 : job;
}

int StartPagePrinter(printer *p)
{
    return p && p->fd >= 0;
}

int WritePrinter(printer *p, const char *bytes, int count, int *written)
{
    int done = 0, n;

    while (p && p->fd >= 0 && done < count && (n = (int)write(p->fd, bytes + done, count - done)) > 0)
        done += n;
    if (written)
        *written = done;
    return p && p->fd >= 0 && done == count;
}

int EndPagePrinter(printer *p)
{
    return p && p->fd >= 0;
}

int EndDocPrinter(printer *p)
{
    int ok = p && p->fd >= 0 && close(p->fd) == 0;

    if (p)
        p->fd = -1;
    return ok;
}

int ClosePrinter(printer *p)
{
    if (!p)
        return 0;
    if (p->fd >= 0)
        close(p->fd);
    free(p);
    return 1;
}
