/* Stand-in for a serial line's driver: an LD_PRELOAD library that lets Mono's SerialPort open a
 * pseudo-terminal (the socat pair of stubs/device.sh). A pty has no modem lines, so TIOCMGET,
 * TIOCMSET, TIOCMBIS and TIOCMBIC fail with ENOTTY: here they succeed, with every line read as 0.
 * A pty drops PARENB, so tcsetattr with parity set fails with EINVAL: here parity is dropped.
 * Build: gcc -shared -fPIC -o ptyserial.so ptyserial.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <termios.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY
        && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}

int tcsetattr(int fd, int actions, const struct termios *termios)
{
    static int (*real_tcsetattr)(int, int, const struct termios *);
    struct termios without_parity;
    int result;

    if (!real_tcsetattr)
        real_tcsetattr = dlsym(RTLD_NEXT, "tcsetattr");
    result = real_tcsetattr(fd, actions, termios);
    if (result == -1 && errno == EINVAL && (termios->c_cflag & PARENB))
    {
        without_parity = *termios;
        without_parity.c_cflag &= ~(PARENB | PARODD | CMSPAR);
        result = real_tcsetattr(fd, actions, &without_parity);
    }
    return result;
}
