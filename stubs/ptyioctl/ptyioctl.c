/*
 * Stand-in for a serial port's modem lines, which a pty does not have. Preloaded with LD_PRELOAD
 * into Mono, it lets the modem-line requests that SerialPort makes (TIOCMGET, TIOCMSET, TIOCMBIS,
 * TIOCMBIC) succeed where the real call fails with ENOTTY or EINVAL, TIOCMGET reporting no lines
 * set, so that the real SerialPort code runs over a socat pty pair unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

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
		real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

	result = real_ioctl(fd, request, arg);
	if (result < 0 && (errno == ENOTTY || errno == EINVAL)
	    && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
		if (request == TIOCMGET)
			*(int *)arg = 0;
		return 0;
	}
	return result;
}
