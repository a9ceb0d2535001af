/* Stand-in for a CALDEZO unit on the network: it announces a host name and,
   when given, a service on that host, through avahi-core.

   device HOST IPV4 [NAME TYPE PORT [TXT...]]

   It publishes the A record HOST -> IPV4 and the service NAME of TYPE on HOST
   at PORT with the TXT strings, and prints one line once they are established.
   When its standard input closes, or on SIGTERM, it withdraws them, so that
   goodbye packets go out, and exits. Like the stand-in for mDNSDLL.dll, it uses
   only the interface MDNSDLL_INTERFACE names, when set. */
#include <signal.h>
#include <stdio.h>
#include <unistd.h>
#include <sys/signalfd.h>
#include <avahi-common/error.h>
#include <avahi-common/simple-watch.h>
#include <avahi-common/timeval.h>
#include <avahi-core/publish.h>
#include "server.h"

static int count;
static char **args;
static AvahiAddress address;
static AvahiSimplePoll *loop;
static AvahiSEntryGroup *group;
static AvahiWatch *watches[2];

static void fail(const char *what, int error)
{
    fprintf(stderr, "device: %s: %s\n", what, avahi_strerror(error));
    exit(1);
}

static void on_group(AvahiServer *s, AvahiSEntryGroup *g, AvahiEntryGroupState state, void *userdata)
{
    if (state == AVAHI_ENTRY_GROUP_ESTABLISHED)
    {
        printf("established %s\n", args[1]);
        fflush(stdout);
    }
    else if (state == AVAHI_ENTRY_GROUP_COLLISION || state == AVAHI_ENTRY_GROUP_FAILURE)
    {
        fail(args[1], state == AVAHI_ENTRY_GROUP_COLLISION ? AVAHI_ERR_COLLISION : avahi_server_errno(s));
    }
}

static void on_server(AvahiServer *s, AvahiServerState state, void *userdata)
{
    int error;

    if (state != AVAHI_SERVER_RUNNING || group)
    {
        return;
    }
    group = avahi_s_entry_group_new(s, on_group, NULL);
    error = avahi_server_add_address(s, group, AVAHI_IF_UNSPEC, AVAHI_PROTO_INET, 0, args[1], &address);
    if (!error && count > 5)
    {
        AvahiStringList *txt = avahi_string_list_new_from_array((const char **)args + 6, count - 6);

        error = avahi_server_add_service_strlst(s, group, AVAHI_IF_UNSPEC, AVAHI_PROTO_INET, 0, args[3], args[4], NULL, args[1], atoi(args[5]), txt);
        avahi_string_list_free(txt);
    }
    if (error || (error = avahi_s_entry_group_commit(group)))
    {
        fail(args[1], error);
    }
}

static void on_done(AvahiTimeout *t, void *userdata)
{
    avahi_simple_poll_quit(loop);
}

static void on_quit(AvahiWatch *w, int fd, AvahiWatchEvent event, void *userdata)
{
    const AvahiPoll *api = avahi_simple_poll_get(loop);
    char buffer[256];
    struct timeval tv;

    if (fd == 0 && read(0, buffer, sizeof buffer) > 0)
    {
        return;
    }
    api->watch_free(watches[0]);
    api->watch_free(watches[1]);
    if (group)
    {
        avahi_s_entry_group_free(group);
    }
    api->timeout_new(api, avahi_elapse_time(&tv, 1000, 0), on_done, NULL);
}

int main(int argc, char *argv[])
{
    const AvahiPoll *api;
    sigset_t set;
    int error;

    if ((argc != 3 && argc < 6) || !avahi_address_parse(argv[2], AVAHI_PROTO_INET, &address))
    {
        fprintf(stderr, "usage: device HOST IPV4 [NAME TYPE PORT [TXT...]]\n");
        return 2;
    }
    count = argc;
    args = argv;
    sigemptyset(&set);
    sigaddset(&set, SIGTERM);
    sigprocmask(SIG_BLOCK, &set, NULL);
    loop = avahi_simple_poll_new();
    api = avahi_simple_poll_get(loop);
    watches[0] = api->watch_new(api, 0, AVAHI_WATCH_IN | AVAHI_WATCH_HUP, on_quit, NULL);
    watches[1] = api->watch_new(api, signalfd(-1, &set, 0), AVAHI_WATCH_IN, on_quit, NULL);
    if (!server_new(api, on_server, NULL, &error))
    {
        fail("server", error);
    }
    avahi_simple_poll_loop(loop);
    return 0;
}
