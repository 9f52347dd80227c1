/*
 * zfclientlib stand-in: a plain native replacement for the five LGD functions of zfclientlib.dll
 * that VellaTro.gdsyn.LGDClient binds (createLGDClient, connectToLGDServer, loginLGDServer,
 * releaseLGDClient, sendLGDMessage). There is no LGD (copy-trading sign-in and licence) server
 * behind it: connecting only reports "connected" through the callback, and every login is refused
 * with a LGD_LOGIN_RES (2002) reply carrying an error and no nick, days, rule count or rights, so
 * nothing is ever granted. Messages sent afterwards are not delivered (non-zero result).
 * The reply is written in the wire format VellaTro.utility.RecvMsgBuffer reads.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define LGD_LOGIN_RES 2002
#define LOGIN_REFUSED 1

typedef void (*ConnectedEvent)(int status);
typedef void (*MessageEvent)(int msgId, int msgLen, void *buffer);

typedef struct {
    ConnectedEvent onConnected;
    MessageEvent onMessage;
} LGDClient;

/* "登录失败：本机替代服务不提供账号验证" in GBK, read by LGDClient with ReadGBKString. */
static const char REFUSE_MSG_GBK[] =
    "\xb5\xc7\xc2\xbc\xca\xa7\xb0\xdc\xa3\xba\xb1\xbe\xbb\xfa\xcc\xe6\xb4\xfa\xb7\xfe"
    "\xce\xf1\xb2\xbb\xcc\xe1\xb9\xa9\xd5\xcb\xba\xc5\xd1\xe9\xd6\xa4";

typedef struct {
    unsigned char data[1024];
    int size;
} Buffer;

static void put_bytes(Buffer *b, const void *p, int n)
{
    if (n < 0 || b->size + n > (int)sizeof(b->data))
        return;
    memcpy(b->data + b->size, p, n);
    b->size += n;
}

/* little-endian 32-bit int */
static void put_int(Buffer *b, int32_t v)
{
    unsigned char x[4] = { v & 0xff, (v >> 8) & 0xff, (v >> 16) & 0xff, (v >> 24) & 0xff };
    put_bytes(b, x, 4);
}

/* string: little-endian 16-bit byte length, then the bytes (no terminator) */
static void put_str(Buffer *b, const char *s)
{
    int n = s ? (int)strlen(s) : 0;
    unsigned char x[2] = { n & 0xff, (n >> 8) & 0xff };
    put_bytes(b, x, 2);
    put_bytes(b, s, n);
}

void *createLGDClient(ConnectedEvent cb1, MessageEvent cb2)
{
    LGDClient *c = (LGDClient *)calloc(1, sizeof(LGDClient));
    if (c) {
        c->onConnected = cb1;
        c->onMessage = cb2;
    }
    return c;
}

static void *connect_thread(void *arg)
{
    ConnectedEvent cb = (ConnectedEvent)arg;
    cb(0); /* 0: connected */
    return NULL;
}

/* Reports "connected" (status 0) from a worker thread, as a network client would. */
void *connectToLGDServer(void *lgd, const char *ip, int port, int useBS, const char *origin)
{
    LGDClient *c = (LGDClient *)lgd;
    pthread_t tid;
    (void)ip; (void)port; (void)useBS; (void)origin;
    if (!c)
        return NULL;
    if (c->onConnected) {
        if (pthread_create(&tid, NULL, connect_thread, (void *)c->onConnected) == 0)
            pthread_detach(tid);
    }
    return c;
}

/* Always refuses: 2002 = user id, error code, GBK error text, and nothing after. */
void loginLGDServer(void *lgd, const char *userId, const char *passwd, int clientId)
{
    LGDClient *c = (LGDClient *)lgd;
    MessageEvent cb;
    Buffer b;
    (void)passwd; (void)clientId;
    if (!c || !c->onMessage)
        return;
    cb = c->onMessage;
    b.size = 0;
    put_str(&b, userId);
    put_int(&b, LOGIN_REFUSED);
    put_str(&b, REFUSE_MSG_GBK);
    cb(LGD_LOGIN_RES, b.size, b.data);
}

void releaseLGDClient(void *lgd)
{
    free(lgd);
}

/* Nothing is delivered: there is no server and no login is ever accepted. */
int sendLGDMessage(void *lgd, int msgId, int msgLen, void *msg)
{
    (void)lgd; (void)msgId; (void)msgLen; (void)msg;
    return -1;
}
