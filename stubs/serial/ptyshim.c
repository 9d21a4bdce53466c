/* Stand-in for the serial equipment's cable: with socat, a pseudo-terminal pair plays COMn.
 * Mono's SerialPort.Open sets DTR and RTS through TIOCMGET/TIOCMSET, which a pseudo-terminal
 * answers with ENOTTY. Preloaded into mono (LD_PRELOAD), this wrapper of ioctl answers those two
 * requests with success instead, TIOCMGET with no modem lines set.
 * Build: gcc -shared -fPIC -o ptyshim.so ptyshim.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*ioctl_real)(int, unsigned long, void *);
    va_list args;
    void *arg;
    int r;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!ioctl_real)
        ioctl_real = (int (*)(int, unsigned long, void *)) dlsym(RTLD_NEXT, "ioctl");
    r = ioctl_real(fd, request, arg);
    if (r == -1 && errno == ENOTTY && (request == TIOCMGET || request == TIOCMSET)) {
        if (request == TIOCMGET)
            *(int *) arg = 0;
        return 0;
    }
    return r;
}
