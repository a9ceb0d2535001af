/* Stand-in for mDNSDLL.dll, the native mDNS stack that CALDEZO.mDNS calls
   through P/Invoke (src/Sources/NativeMethods.cs). It hands the mDNS work to
   avahi-core, an in-process mDNS stack, running on its own poll thread. */
#include <avahi-common/thread-watch.h>
#include "server.h"

enum { NoError = 0, UnknownErr = -65537, BadParamErr = -65540 };

typedef struct Context
{
    AvahiThreadedPoll *poll;
    AvahiServer *server;
} Context;

void mDNSDLL_Close(Context *c)
{
    avahi_threaded_poll_stop(c->poll);
    if (c->server)
    {
        avahi_server_free(c->server);
    }
    avahi_threaded_poll_free(c->poll);
    free(c);
}

Context *mDNSDLL_Init(int *status)
{
    int error;
    Context *c = calloc(1, sizeof(Context));

    *status = UnknownErr;
    if (!(c->poll = avahi_threaded_poll_new()))
    {
        free(c);
        return NULL;
    }
    c->server = server_new(avahi_threaded_poll_get(c->poll), NULL, NULL, &error);
    if (!c->server || avahi_threaded_poll_start(c->poll) < 0)
    {
        mDNSDLL_Close(c);
        return NULL;
    }
    *status = NoError;
    return c;
}
