/* Stand-in for mDNSDLL.dll, the native mDNS stack that CALDEZO.mDNS calls
   through P/Invoke (src/Sources/NativeMethods.cs). It hands the mDNS work to
   avahi-core, an in-process mDNS stack, running on its own poll thread; calls
   from .NET take the poll's lock, callbacks run on the poll thread. */
#include <stdint.h>
#include <string.h>
#include <avahi-common/domain.h>
#include <avahi-common/error.h>
#include <avahi-common/malloc.h>
#include <avahi-common/thread-watch.h>
#include <avahi-core/lookup.h>
#include "server.h"

enum { NoError = 0, UnknownErr = -65537, BadParamErr = -65540 };

/* Laid out as src/Sources/BrowseEvent.cs. */
typedef struct BrowseEvent
{
    int found;
    const char *key, *name, *domain, *type;
    uint8_t ip[4];
    uint16_t port, txtLen;
    const char *txtData;
} BrowseEvent;

typedef void (*BrowseCallback)(BrowseEvent e);

/* Laid out as src/Sources/ResolveEvent.cs. */
typedef struct ResolveEvent
{
    void *resolveContext;
    uint8_t ip[4];
} ResolveEvent;

typedef void (*ResolveCallback)(ResolveEvent e, void *callbackContext);

typedef struct Context
{
    AvahiThreadedPoll *poll;
    AvahiServer *server;
    struct Browse *browses;
    struct Resolve *resolves;
} Context;

/* What the lists below have in common: their first member. */
typedef struct Node
{
    struct Node *next;
} Node;

/* One avahi object of a browse: the service browser of one type, or the
   resolver of one new instance until it answers. */
typedef struct Lookup
{
    struct Lookup *next;
    struct Browse *browse;
    char *type;
    AvahiSServiceBrowser *browser;
    AvahiSServiceResolver *resolver;
} Lookup;

typedef struct Browse
{
    struct Browse *next;
    Context *c;
    BrowseCallback callback;
    AvahiSServiceTypeBrowser *types;
    Lookup *lookups;
} Browse;

typedef struct Resolve
{
    struct Resolve *next;
    Context *c;
    ResolveCallback callback;
    void *callbackContext;
    AvahiSHostNameResolver *resolver;
} Resolve;

static int status_of(AvahiServer *server)
{
    switch (avahi_server_errno(server))
    {
    case AVAHI_ERR_INVALID_HOST_NAME:
    case AVAHI_ERR_INVALID_DOMAIN_NAME:
    case AVAHI_ERR_INVALID_SERVICE_TYPE:
        return BadParamErr;
    default:
        return UnknownErr;
    }
}

static void unlink_node(void *list, void *node)
{
    Node **p = list;

    while (*p != node)
    {
        p = &(*p)->next;
    }
    *p = ((Node *)node)->next;
}

static Lookup *lookup_new(Browse *b)
{
    Lookup *l = calloc(1, sizeof(Lookup));

    l->browse = b;
    l->next = b->lookups;
    b->lookups = l;
    return l;
}

static void lookup_free(Lookup *l)
{
    unlink_node(&l->browse->lookups, l);
    if (l->browser)
    {
        avahi_s_service_browser_free(l->browser);
    }
    if (l->resolver)
    {
        avahi_s_service_resolver_free(l->resolver);
    }
    avahi_free(l->type);
    free(l);
}

/* Found and lost events carry the same key: the instance's full name. */
static void report(Browse *b, BrowseEvent e)
{
    char key[AVAHI_DOMAIN_NAME_MAX];

    avahi_service_name_join(key, sizeof key, e.name, e.type, e.domain);
    e.key = key;
    b->callback(e);
}

static void on_resolved(AvahiSServiceResolver *r, AvahiIfIndex interface, AvahiProtocol protocol, AvahiResolverEvent event,
    const char *name, const char *type, const char *domain, const char *host, const AvahiAddress *a, uint16_t port,
    AvahiStringList *txt, AvahiLookupResultFlags flags, void *userdata)
{
    Lookup *l = userdata;

    if (event == AVAHI_RESOLVER_FOUND)
    {
        size_t length = txt ? avahi_string_list_serialize(txt, NULL, 0) : 0;
        char *data = calloc(1, length + 1);
        BrowseEvent e = { 1, NULL, name, domain, type };

        memcpy(e.ip, &a->data.ipv4.address, 4);
        e.port = port;
        avahi_string_list_serialize(txt, data, length + 1);
        e.txtLen = length;
        e.txtData = data;
        report(l->browse, e);
        free(data);
    }
    lookup_free(l);
}

static void on_service(AvahiSServiceBrowser *sb, AvahiIfIndex interface, AvahiProtocol protocol, AvahiBrowserEvent event,
    const char *name, const char *type, const char *domain, AvahiLookupResultFlags flags, void *userdata)
{
    Browse *b = userdata;

    if (event == AVAHI_BROWSER_NEW)
    {
        Lookup *l = lookup_new(b);

        l->resolver = avahi_s_service_resolver_new(b->c->server, interface, protocol, name, type, domain, AVAHI_PROTO_INET, 0, on_resolved, l);
        if (!l->resolver)
        {
            lookup_free(l);
        }
    }
    else if (event == AVAHI_BROWSER_REMOVE)
    {
        BrowseEvent e = { 0, NULL, name, domain, type };

        report(b, e);
    }
}

static int browse_type(Browse *b, const char *type, const char *domain)
{
    Lookup *l = lookup_new(b);

    l->type = avahi_strdup(type);
    l->browser = avahi_s_service_browser_new(b->c->server, AVAHI_IF_UNSPEC, AVAHI_PROTO_INET, type, domain, 0, on_service, b);
    if (!l->browser)
    {
        lookup_free(l);
        return 0;
    }
    return 1;
}

static void on_type(AvahiSServiceTypeBrowser *tb, AvahiIfIndex interface, AvahiProtocol protocol, AvahiBrowserEvent event,
    const char *type, const char *domain, AvahiLookupResultFlags flags, void *userdata)
{
    Browse *b = userdata;
    Lookup *l = b->lookups;

    if (event != AVAHI_BROWSER_NEW)
    {
        return;
    }
    while (l && !(l->type && !strcmp(l->type, type)))
    {
        l = l->next;
    }
    if (!l)
    {
        browse_type(b, type, domain);
    }
}

static void browse_free(Browse *b)
{
    unlink_node(&b->c->browses, b);
    if (b->types)
    {
        avahi_s_service_type_browser_free(b->types);
    }
    while (b->lookups)
    {
        lookup_free(b->lookups);
    }
    free(b);
}

Browse *mDNSDLL_StartBrowse(Context *c, const char *type, const char *domain, BrowseCallback callback, int *status)
{
    Browse *b = calloc(1, sizeof(Browse));

    b->c = c;
    b->callback = callback;
    avahi_threaded_poll_lock(c->poll);
    b->next = c->browses;
    c->browses = b;
    if (type ? browse_type(b, type, domain)
             : !!(b->types = avahi_s_service_type_browser_new(c->server, AVAHI_IF_UNSPEC, AVAHI_PROTO_INET, domain, 0, on_type, b)))
    {
        *status = NoError;
    }
    else
    {
        *status = status_of(c->server);
        browse_free(b);
        b = NULL;
    }
    avahi_threaded_poll_unlock(c->poll);
    return b;
}

int mDNSDLL_StopBrowse(Browse *b)
{
    AvahiThreadedPoll *poll = b->c->poll;

    avahi_threaded_poll_lock(poll);
    browse_free(b);
    avahi_threaded_poll_unlock(poll);
    return NoError;
}

static void resolve_free(Resolve *r)
{
    unlink_node(&r->c->resolves, r);
    avahi_s_host_name_resolver_free(r->resolver);
    free(r);
}

static void on_host(AvahiSHostNameResolver *hr, AvahiIfIndex interface, AvahiProtocol protocol, AvahiResolverEvent event,
    const char *host_name, const AvahiAddress *a, AvahiLookupResultFlags flags, void *userdata)
{
    Resolve *r = userdata;

    if (event == AVAHI_RESOLVER_FOUND)
    {
        ResolveEvent e = { r };

        memcpy(e.ip, &a->data.ipv4.address, 4);
        r->callback(e, r->callbackContext);
        resolve_free(r);
    }
}

Resolve *mDNSDLL_ResolveName(Context *c, const char *name, ResolveCallback callback, void *callbackContext, int *status)
{
    Resolve *r = calloc(1, sizeof(Resolve));

    r->c = c;
    r->callback = callback;
    r->callbackContext = callbackContext;
    avahi_threaded_poll_lock(c->poll);
    r->resolver = avahi_s_host_name_resolver_new(c->server, AVAHI_IF_UNSPEC, AVAHI_PROTO_INET, name, AVAHI_PROTO_INET, 0, on_host, r);
    if (r->resolver)
    {
        r->next = c->resolves;
        c->resolves = r;
        *status = NoError;
    }
    else
    {
        *status = status_of(c->server);
        free(r);
        r = NULL;
    }
    avahi_threaded_poll_unlock(c->poll);
    return r;
}

/* A lookup that has already answered is no longer in the list: left alone. */
int mDNSDLL_StopResolve(Context *c, Resolve *r)
{
    Resolve *pending;

    avahi_threaded_poll_lock(c->poll);
    pending = c->resolves;
    while (pending && pending != r)
    {
        pending = pending->next;
    }
    if (pending)
    {
        resolve_free(pending);
    }
    avahi_threaded_poll_unlock(c->poll);
    return NoError;
}

void mDNSDLL_Close(Context *c)
{
    avahi_threaded_poll_stop(c->poll);
    while (c->browses)
    {
        browse_free(c->browses);
    }
    while (c->resolves)
    {
        resolve_free(c->resolves);
    }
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
