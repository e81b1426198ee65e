/*
 * Stand-in for GetBestInterfaceEx of Windows' iphlpapi.dll, which NetworkMonitor calls to find the
 * interface that reaches the update host. The argument is the .NET SocketAddress serialization of
 * the address: family as .NET's AddressFamily value (InterNetwork = 2, InterNetworkV6 = 23) in the
 * first two bytes, the port next, then the IPv4 address at offset 4, or the IPv6 address at offset 8.
 * The answer is the interface index (if_nametoindex) of the longest matching route that is up and
 * not a reject route in /proc/net/route (IPv4) or /proc/net/ipv6_route (IPv6), the lower metric
 * winning a tie: 0 on success, ERROR_NOT_FOUND (1168) when no route matches, ERROR_INVALID_PARAMETER
 * (87) for a null argument or another family.
 * Build: gcc -shared -fPIC -O2 -Wall -o stubs/bin/libiphlpapi.so stubs/iphlpapi/iphlpapi.c
 */
#include <net/if.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define ERROR_INVALID_PARAMETER 87u
#define ERROR_NOT_FOUND 1168u
#define ROUTE_UP 0x0001u
#define ROUTE_REJECT 0x0200u

/* Keeps the route if it is usable and beats the best one so far. */
static void consider(const char *iface, unsigned flags, int prefix, unsigned metric,
                     char *best, int *bestPrefix, unsigned *bestMetric) {
    if (!(flags & ROUTE_UP) || (flags & ROUTE_REJECT))
        return;
    if (prefix > *bestPrefix || (prefix == *bestPrefix && metric < *bestMetric)) {
        strcpy(best, iface);
        *bestPrefix = prefix;
        *bestMetric = metric;
    }
}

static void best_route_v4(const unsigned char *address, char *best, int *bestPrefix, unsigned *bestMetric) {
    FILE *f = fopen("/proc/net/route", "r");
    char line[512], iface[IF_NAMESIZE];
    uint32_t addr, dest, mask;
    unsigned flags, metric;
    if (!f)
        return;
    memcpy(&addr, address, 4); /* the file prints each raw 32-bit value, so compare raw values */
    while (fgets(line, sizeof line, f)) {
        if (sscanf(line, "%15s %x %*x %x %*d %*d %u %x", iface, &dest, &flags, &metric, &mask) == 5
            && (addr & mask) == dest)
            consider(iface, flags, __builtin_popcount(mask), metric, best, bestPrefix, bestMetric);
    }
    fclose(f);
}

static void best_route_v6(const unsigned char *address, char *best, int *bestPrefix, unsigned *bestMetric) {
    FILE *f = fopen("/proc/net/ipv6_route", "r");
    char line[512], dest[33], iface[IF_NAMESIZE];
    unsigned prefix, metric, flags, byte;
    int i, match;
    if (!f)
        return;
    while (fgets(line, sizeof line, f)) {
        if (sscanf(line, "%32s %x %*s %*s %*s %x %*x %*x %x %15s", dest, &prefix, &metric, &flags, iface) != 5
            || prefix > 128)
            continue;
        for (i = 0, match = 1; match && i * 8 < (int)prefix; i++) {
            unsigned bits = prefix - i * 8 >= 8 ? 0xFFu : (0xFF00u >> (prefix - i * 8)) & 0xFFu;
            match = sscanf(dest + 2 * i, "%2x", &byte) == 1 && ((address[i] ^ byte) & bits) == 0;
        }
        if (match)
            consider(iface, flags, (int)prefix, metric, best, bestPrefix, bestMetric);
    }
    fclose(f);
}

unsigned int GetBestInterfaceEx(const unsigned char *sockaddr, unsigned int *index) {
    char best[IF_NAMESIZE] = "";
    int bestPrefix = -1;
    unsigned bestMetric = 0;
    unsigned family;
    if (!sockaddr || !index)
        return ERROR_INVALID_PARAMETER;
    family = sockaddr[0] | (sockaddr[1] << 8);
    if (family == 2)
        best_route_v4(sockaddr + 4, best, &bestPrefix, &bestMetric);
    else if (family == 23)
        best_route_v6(sockaddr + 8, best, &bestPrefix, &bestMetric);
    else
        return ERROR_INVALID_PARAMETER;
    if (bestPrefix < 0 || (*index = if_nametoindex(best)) == 0)
        return ERROR_NOT_FOUND;
    return 0;
}
