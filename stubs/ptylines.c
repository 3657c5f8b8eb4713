/* Stand-in for a serial device's modem lines: an LD_PRELOAD shim for a socat pseudo-terminal pair.
 * On a pseudo-terminal the kernel answers TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC with ENOTTY,
 * and Mono's SerialPort.Open() then fails. Where one of those four fails so, the line bits are kept
 * in a word of this shim's own and answered from it, as a cable's lines would be; every other call
 * goes through unchanged.
 * Build: gcc -shared -fPIC -o stubs/ptylines.so stubs/ptylines.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int lines;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY) {
        int *bits = arg;
        switch (request) {
        case TIOCMGET: *bits = lines; return 0;
        case TIOCMSET: lines = *bits; return 0;
        case TIOCMBIS: lines |= *bits; return 0;
        case TIOCMBIC: lines &= ~*bits; return 0;
        }
    }
    return result;
}
