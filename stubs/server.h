/* Stand-in part: the avahi-core server that the stand-in for mDNSDLL.dll and
   the device stand-in both run. It publishes none of this host's own records,
   uses IPv4 only, and, when MDNSDLL_INTERFACE is set, only that interface. */
#include <stdlib.h>
#include <avahi-common/strlst.h>
#include <avahi-core/core.h>

static AvahiServer *server_new(const AvahiPoll *poll, AvahiServerCallback callback, void *userdata, int *error)
{
    AvahiServerConfig config;
    AvahiServer *server;
    const char *interface = getenv("MDNSDLL_INTERFACE");

    avahi_server_config_init(&config);
    config.publish_hinfo = config.publish_addresses = config.publish_workstation = config.publish_domain = 0;
    config.use_ipv6 = 0;
    if (interface)
    {
        config.allow_interfaces = avahi_string_list_new(interface, NULL);
    }
    server = avahi_server_new(poll, &config, callback, userdata, error);
    avahi_server_config_free(&config);
    return server;
}
