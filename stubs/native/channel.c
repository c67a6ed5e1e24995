/*
 * Stand-in for the USB and Dot4 channel libraries (hppccompio, hppdcompio, hpbuio32, FXCompChannel,
 * d4channel); one source, built under each name (each library keeps its own state), with the
 * functions of their DllImports that the project's code calls.
 * An opened port or Dot4 address is a TCP connection to 127.0.0.1 on the port that the CHANNEL_PORT
 * environment variable names, so HTTP over "USB" reaches a local server; reads and writes go over it,
 * each waiting up to 10 s. The exclusive lock holds one key at a time, for its duration in ms; while
 * it is held only a port name that carries the key ("USB001[key]") opens, and only that key releases it.
 */
#include <arpa/inet.h>
#include <netinet/in.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <time.h>
#include <unistd.h>

static int channel = -1;
static char lock_key[256];
static struct timespec lock_end;

static int lock_held(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    if (lock_key[0] != '\0' && (now.tv_sec > lock_end.tv_sec || (now.tv_sec == lock_end.tv_sec && now.tv_nsec >= lock_end.tv_nsec)))
        lock_key[0] = '\0';
    return lock_key[0] != '\0';
}

static int key_allowed(const char *key)
{
    return !lock_held() || (key != NULL && strcmp(key, lock_key) == 0);
}

/* The key of a port name "PORT[key]", or NULL. */
static const char *port_key(const char *port, char *key, size_t size)
{
    const char *open = port ? strchr(port, '[') : NULL;
    const char *close = open ? strchr(open, ']') : NULL;
    if (close == NULL || (size_t)(close - open) > size)
        return NULL;
    memcpy(key, open + 1, close - open - 1);
    key[close - open - 1] = '\0';
    return key;
}

static int connect_endpoint(void)
{
    const char *port = getenv("CHANNEL_PORT");
    struct sockaddr_in address;
    struct timeval tv = { 10, 0 };
    int fd;

    if (port == NULL || (fd = socket(AF_INET, SOCK_STREAM, 0)) < 0)
        return -1;
    memset(&address, 0, sizeof address);
    address.sin_family = AF_INET;
    address.sin_port = htons((uint16_t)atoi(port));
    address.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    if (connect(fd, (struct sockaddr *)&address, sizeof address) != 0) {
        close(fd);
        return -1;
    }
    setsockopt(fd, SOL_SOCKET, SO_RCVTIMEO, &tv, sizeof tv);
    setsockopt(fd, SOL_SOCKET, SO_SNDTIMEO, &tv, sizeof tv);
    return fd;
}

int OpenBulk(const char *port)
{
    char key[256];
    if (channel >= 0 || !key_allowed(port_key(port, key, sizeof key)))
        return 0;
    channel = connect_endpoint();
    return channel >= 0;
}

int CloseBulk(void)
{
    if (channel < 0)
        return 0;
    close(channel);
    channel = -1;
    return 1;
}

/* Reads what has come, up to *size bytes; at the end of the connection *size is 0. */
int ReadBulk(unsigned char *bytes, uint64_t *size)
{
    ssize_t n = channel < 0 ? -1 : recv(channel, bytes, (size_t)*size, 0);
    *size = n > 0 ? (uint64_t)n : 0;
    return n >= 0;
}

int WriteBulk(const unsigned char *bytes, uint64_t *size)
{
    uint64_t sent = 0;
    while (channel >= 0 && sent < *size) {
        ssize_t n = send(channel, bytes + sent, (size_t)(*size - sent), MSG_NOSIGNAL);
        if (n <= 0)
            break;
        sent += (uint64_t)n;
    }
    if (sent == *size)
        return 1;
    *size = sent;
    return 0;
}

int ExclusiveBulkLock(const char *port, const char *key, uint64_t duration)
{
    if (key == NULL || *key == '\0' || strlen(key) >= sizeof lock_key || !key_allowed(key))
        return 0;
    strcpy(lock_key, key);
    clock_gettime(CLOCK_MONOTONIC, &lock_end);
    lock_end.tv_sec += (time_t)(duration / 1000);
    lock_end.tv_nsec += (long)(duration % 1000) * 1000000L;
    if (lock_end.tv_nsec >= 1000000000L) {
        lock_end.tv_sec++;
        lock_end.tv_nsec -= 1000000000L;
    }
    return 1;
}

int ExclusiveBulkUnlock(const char *port, const char *key)
{
    if (!lock_held() || key == NULL || strcmp(key, lock_key) != 0)
        return 0;
    lock_key[0] = '\0';
    return 1;
}

/* Dot4 (d4channel): the same connection. */
int OpenConnection(const char *address, int port, const char *serviceName, int stream)
{
    return OpenBulk(address);
}

int Close(void)
{
    return CloseBulk();
}

int Read(unsigned char *bytes, uint64_t *size)
{
    return ReadBulk(bytes, size);
}

int Write(const unsigned char *bytes, uint64_t *size)
{
    return WriteBulk(bytes, size);
}
