/* Stand-in for the projector's serial line (not part of my_rs232): an LD_PRELOAD shim.
 * A pty made by socat refuses the modem-line ioctls that Mono's SerialPort.Open needs.
 * This shim answers TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC as a serial port with modem
 * lines would, keeping the line state per process, and passes every other ioctl through. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int lines = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*next)(int, unsigned long, void *);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    int *bits = arg;
    switch (request) {
    case TIOCMGET: *bits = lines; return 0;
    case TIOCMSET: lines = *bits; return 0;
    case TIOCMBIS: lines |= *bits; return 0;
    case TIOCMBIC: lines &= ~*bits; return 0;
    }
    if (!next)
        next = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    return next(fd, request, arg);
}
