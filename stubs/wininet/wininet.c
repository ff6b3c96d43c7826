/* STAND-IN for the Windows library wininet.dll, built as libwininet.so by run.sh: only
   InternetGetConnectedState, which MServer calls. It does the real check here: connected, with the
   LAN flag (INTERNET_CONNECTION_LAN = 0x02), when a network interface other than loopback is up. */
#include <ifaddrs.h>
#include <net/if.h>

int InternetGetConnectedState(int *flags, int reserved)
{
    struct ifaddrs *list, *i;
    int up = 0;
    (void)reserved;
    if (getifaddrs(&list) == 0) {
        for (i = list; i; i = i->ifa_next)
            if ((i->ifa_flags & IFF_UP) && !(i->ifa_flags & IFF_LOOPBACK))
                up = 1;
        freeifaddrs(list);
    }
    *flags = up ? 0x02 : 0;
    return up;
}
