/*
 * Stand-in for the network discovery SDK (hpzjcd01.dll) that RBacabodMarshaller calls. The devices
 * it can find are read at SDI_startup from the file that the DISCOVERY_DEVICES_FILE environment
 * variable names, one device a line: its MAC address, its IPv4 address ("-" for none) and any
 * number of IPv6 addresses, separated by spaces. SDI_discoverMAC finds the devices of one MAC
 * address (with or without '-' or ':' separators, any case).
 */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { SDI_SUCCESS = 0, SDI_NOT_ENOUGH_CHAR_SPACE = 1, SDI_NO_V6_ADDRESSES = 2, SDI_ERROR = 3 };

#define MAX_DEVICES 64

typedef struct { char mac[13]; char ipv4[64]; char ipv6[512]; unsigned ipv6_count; } DEVICE;

static DEVICE devices[MAX_DEVICES];
static int device_count = -1;
static DEVICE *found[MAX_DEVICES];
static int found_count;

/* The MAC's 12 hex digits in upper case, or "" where it has no 12 digits. */
static void normalize_mac(const char *in, char out[13])
{
    int n = 0;
    for (; *in && n < 13; in++) {
        if (isxdigit((unsigned char)*in))
            out[n++] = (char)toupper((unsigned char)*in);
        else if (*in != '-' && *in != ':')
            break;
    }
    out[n == 12 && (*in == '\0' || isspace((unsigned char)*in)) ? 12 : 0] = '\0';
}

int SDI_startup(unsigned char openFwApplicationException)
{
    const char *path = getenv("DISCOVERY_DEVICES_FILE");
    char line[1024];
    FILE *file;

    device_count = 0;
    found_count = 0;
    if (path == NULL || (file = fopen(path, "r")) == NULL)
        return SDI_ERROR;
    while (device_count < MAX_DEVICES && fgets(line, sizeof line, file) != NULL) {
        DEVICE *device = &devices[device_count];
        char *word = strtok(line, " \t\r\n");
        if (word == NULL)
            continue;
        normalize_mac(word, device->mac);
        word = strtok(NULL, " \t\r\n");
        snprintf(device->ipv4, sizeof device->ipv4, "%s", (word == NULL || strcmp(word, "-") == 0) ? "" : word);
        device->ipv6[0] = '\0';
        device->ipv6_count = 0;
        while ((word = strtok(NULL, " \t\r\n")) != NULL && strlen(device->ipv6) + strlen(word) + 2 < sizeof device->ipv6) {
            if (device->ipv6_count++ > 0)
                strcat(device->ipv6, " ");
            strcat(device->ipv6, word);
        }
        device_count++;
    }
    fclose(file);
    return SDI_SUCCESS;
}

int SDI_shutdown(unsigned char closeFwApplicationException)
{
    device_count = -1;
    found_count = 0;
    return SDI_SUCCESS;
}

int SDI_discoverMAC(const char *addr, const char *modelFilter, void *callback, void *privateData)
{
    char mac[13];
    int i;

    if (device_count < 0 || addr == NULL)
        return SDI_ERROR;
    normalize_mac(addr, mac);
    found_count = 0;
    for (i = 0; i < device_count; i++)
        if (mac[0] != '\0' && strcmp(devices[i].mac, mac) == 0)
            found[found_count++] = &devices[i];
    return SDI_SUCCESS;
}

int SDI_getNumDiscoveredDevices(int *numDevices)
{
    *numDevices = found_count;
    return device_count < 0 ? SDI_ERROR : SDI_SUCCESS;
}

/* Copies text into buf where it fits with its NUL (*copied: its length); otherwise *copied is the size it takes. */
static int copy_out(const char *text, char *buf, uint32_t bufSize, uint32_t *copied)
{
    size_t length = strlen(text);
    if (buf == NULL || bufSize < length + 1) {
        *copied = (uint32_t)length + 1;
        return SDI_NOT_ENOUGH_CHAR_SPACE;
    }
    memcpy(buf, text, length + 1);
    *copied = (uint32_t)length;
    return SDI_SUCCESS;
}

int SDI_getIPAddress(int index, char *addr, uint32_t bufSize, uint32_t *sizeCopied)
{
    *sizeCopied = 0;
    if (index < 0 || index >= found_count)
        return SDI_ERROR;
    if (found[index]->ipv4[0] == '\0')
        return SDI_SUCCESS;
    return copy_out(found[index]->ipv4, addr, bufSize, sizeCopied);
}

int SDI_getIPv6Addresses(int index, char *addrList, uint32_t bufSize, uint32_t *numAddresses, uint32_t *numCopied)
{
    *numAddresses = 0;
    *numCopied = 0;
    if (index < 0 || index >= found_count)
        return SDI_ERROR;
    if (found[index]->ipv6_count == 0)
        return SDI_NO_V6_ADDRESSES;
    *numAddresses = found[index]->ipv6_count;
    return copy_out(found[index]->ipv6, addrList, bufSize, numCopied);
}
