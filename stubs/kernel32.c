/*
 * Stand-in for the Windows kernel32 serial calls that APISerialPort's CommAPI imports, built to
 * libkernel32.so for Linux and Mono. A port "\\.\NAME" is the file NAME in the folder named by
 * COMM_DEVICE_DIR (a pty's other side stands in for the serial line). Failures return 0 (or -1
 * from CreateFile) with errno set, which Mono hands on as the last Win32 error.
 */
#include <errno.h>
#include <fcntl.h>
#include <poll.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/ioctl.h>
#include <termios.h>
#include <unistd.h>

typedef struct {
    uint32_t DCBlength, BaudRate, Flags;
    uint16_t wReserved, XonLim, XoffLim;
    uint8_t ByteSize, Parity, StopBits;
    char XonChar, XoffChar, ErrorChar, EofChar, EvtChar;
    uint16_t wReserved1;
} DCB;

typedef struct {
    uint32_t ReadIntervalTimeout, ReadTotalTimeoutMultiplier, ReadTotalTimeoutConstant;
    uint32_t WriteTotalTimeoutMultiplier, WriteTotalTimeoutConstant;
} COMMTIMEOUTS;

typedef struct {
    uint32_t Flags, cbInQue, cbOutQue;
} COMSTAT;

#define MAXFD 1024
static COMMTIMEOUTS timeouts[MAXFD];

/* A handle is an open file descriptor. */
static int valid(intptr_t h)
{
    if (h < 0 || h >= MAXFD || fcntl((int)h, F_GETFD) == -1) {
        errno = EBADF;
        return 0;
    }
    return 1;
}

intptr_t CreateFileA(const char *name, uint32_t access, uint32_t share, void *security,
                     uint32_t disposition, uint32_t flags, void *templ)
{
    const char *dir = getenv("COMM_DEVICE_DIR");
    char path[4096];
    struct termios t;
    int fd;

    if (strncmp(name, "\\\\.\\", 4) == 0)
        name += 4;
    snprintf(path, sizeof path, "%s/%s", dir ? dir : ".", name);
    fd = open(path, O_RDWR | O_NOCTTY);
    if (fd < 0)
        return -1;
    if (fd >= MAXFD) {
        close(fd);
        errno = EMFILE;
        return -1;
    }
    if (tcgetattr(fd, &t) == 0) {
        cfmakeraw(&t);
        tcsetattr(fd, TCSANOW, &t);
    }
    memset(&timeouts[fd], 0, sizeof timeouts[fd]);
    return fd;
}

int SetupComm(intptr_t h, uint32_t inQueue, uint32_t outQueue)
{
    return valid(h);
}

int SetCommMask(intptr_t h, uint32_t mask)
{
    return valid(h);
}

static speed_t speed(uint32_t baud)
{
    static const struct { uint32_t baud; speed_t code; } map[] = {
        {300, B300}, {600, B600}, {1200, B1200}, {2400, B2400}, {4800, B4800}, {9600, B9600},
        {19200, B19200}, {38400, B38400}, {57600, B57600}, {115200, B115200}, {230400, B230400},
    };
    size_t i;
    for (i = 0; i < sizeof map / sizeof map[0]; i++)
        if (map[i].baud == baud)
            return map[i].code;
    return 0;
}

int SetCommState(intptr_t h, const DCB *dcb)
{
    static const tcflag_t sizes[] = {CS5, CS6, CS7, CS8};
    struct termios t;
    speed_t s = speed(dcb->BaudRate);

    if (!valid(h) || tcgetattr((int)h, &t) != 0)
        return 0;
    if (s == 0 || dcb->ByteSize < 5 || dcb->ByteSize > 8 || dcb->Parity > 4 || dcb->StopBits > 2) {
        errno = EINVAL;
        return 0;
    }
    cfsetispeed(&t, s);
    cfsetospeed(&t, s);
    t.c_cflag &= ~(CSIZE | PARENB | PARODD | CMSPAR | CSTOPB);
    t.c_cflag |= sizes[dcb->ByteSize - 5];
    /* Parity: 0 none, 1 odd, 2 even, 3 mark, 4 space. */
    if (dcb->Parity != 0)
        t.c_cflag |= PARENB;
    if (dcb->Parity == 1 || dcb->Parity == 3)
        t.c_cflag |= PARODD;
    if (dcb->Parity >= 3)
        t.c_cflag |= CMSPAR;
    /* Stop bits: 0 one, 1 one and a half, 2 two; termios has no 1.5, two is the nearest. */
    if (dcb->StopBits != 0)
        t.c_cflag |= CSTOPB;
    return tcsetattr((int)h, TCSANOW, &t) == 0;
}

int SetCommTimeouts(intptr_t h, const COMMTIMEOUTS *ct)
{
    if (!valid(h))
        return 0;
    timeouts[h] = *ct;
    return 1;
}

/* Waits at most the read time-out and returns what came: 0 bytes on a time-out, and also when
 * the other end has hung up (after waiting the time-out too). */
int ReadFile(intptr_t h, uint8_t *buf, uint32_t len, uint32_t *nread, void *overlapped)
{
    const COMMTIMEOUTS *ct;
    struct pollfd p;
    int wait, r;
    ssize_t n;

    if (!valid(h))
        return 0;
    ct = &timeouts[h];
    *nread = 0;
    wait = (int)(ct->ReadTotalTimeoutConstant + ct->ReadTotalTimeoutMultiplier * len);
    if (wait == 0 && ct->ReadIntervalTimeout == 0)
        wait = -1;
    p.fd = (int)h;
    p.events = POLLIN;
    r = poll(&p, 1, wait);
    if (r < 0)
        return 0;
    if (r > 0 && (p.revents & POLLIN)) {
        n = read((int)h, buf, len);
        if (n > 0) {
            *nread = (uint32_t)n;
            return 1;
        }
        if (n < 0 && errno != EIO)
            return 0;
    }
    if (r > 0 && wait > 0)
        usleep((useconds_t)wait * 1000);
    return 1;
}

int WriteFile(intptr_t h, const uint8_t *buf, uint32_t len, uint32_t *nwritten, void *overlapped)
{
    ssize_t n;

    if (!valid(h))
        return 0;
    n = write((int)h, buf, len);
    if (n < 0)
        return 0;
    *nwritten = (uint32_t)n;
    return 1;
}

int ClearCommError(intptr_t h, uint32_t *errors, COMSTAT *stat)
{
    int queued = 0;

    if (!valid(h))
        return 0;
    if (errors)
        *errors = 0;
    if (stat) {
        memset(stat, 0, sizeof *stat);
        if (ioctl((int)h, FIONREAD, &queued) == 0)
            stat->cbInQue = (uint32_t)queued;
    }
    return 1;
}

int CloseHandle(intptr_t h)
{
    if (!valid(h))
        return 0;
    return close((int)h) == 0;
}
