/*
 * Stand-in for the Kvaser CANlib driver (canlib32), with one data logger module on its bus.
 * It is built as libcanlib32.so for the tests on Linux; on Windows Kvaser's own canlib32.dll
 * is used. It exports only the entry points that KvaserCANLib imports, with the same argument
 * sizes (CANlib's C long is 32 bits on Windows, so it is int32_t here).
 *
 * One virtual channel; handles on it at 250 kbit/s reach the module and receive what it sends.
 * The module keeps its own clock, unset (1970-01-01 00:00:00) when the library starts: a
 * standard frame with the REQ date/time id makes it answer with a GET date/time frame carrying
 * the clock as 4 little-endian bytes of seconds since 1970, and a SET date/time frame with 4
 * such bytes sets the clock.
 */
#include <pthread.h>
#include <stddef.h>
#include <stdint.h>
#include <string.h>
#include <time.h>

#define canOK 0
#define canERR_PARAM (-1)
#define canERR_NOMSG (-2)
#define canERR_NOTFOUND (-3)
#define canERR_INVHANDLE (-10)

#define canBITRATE_250K (-3)
#define canMSG_STD 0x2
#define canOPEN_ACCEPT_VIRTUAL 0x20
#define canCHANNELDATA_DEVDESCR_ASCII 26

#define SET_DATE_TIME_ID 0x7E0
#define REQ_DATE_TIME_ID 0x7E1
#define GET_DATE_TIME_ID 0x7E2

#define CHANNEL_NAME "Virtual CAN channel 0 (stand-in)"
#define MAX_HANDLES 8
#define QUEUE_SIZE 64

typedef struct {
    int32_t id;
    uint8_t data[8];
    uint32_t dlc;
    uint32_t flags;
    uint32_t time;
} frame_t;

typedef struct {
    int open;
    int on_bus;
    int32_t freq;
    frame_t queue[QUEUE_SIZE];
    int head;
    int count;
} handle_t;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t received = PTHREAD_COND_INITIALIZER;
static handle_t handles[MAX_HANDLES];
static int started;
static double start_time;
/* The module's clock: module_seconds at the moment module_set_at. */
static double module_seconds;
static double module_set_at;

static double now(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec + ts.tv_nsec / 1e9;
}

static handle_t *open_handle(int hnd)
{
    return hnd >= 0 && hnd < MAX_HANDLES && handles[hnd].open ? &handles[hnd] : NULL;
}

/* Puts a frame from the module into the receive queue of every handle that is on the bus. */
static void module_send(int32_t id, const uint8_t *data, uint32_t dlc)
{
    for (int i = 0; i < MAX_HANDLES; i++) {
        handle_t *h = &handles[i];
        if (!h->open || !h->on_bus || h->freq != canBITRATE_250K || h->count == QUEUE_SIZE)
            continue;
        frame_t *f = &h->queue[(h->head + h->count++) % QUEUE_SIZE];
        f->id = id;
        memcpy(f->data, data, dlc);
        f->dlc = dlc;
        f->flags = canMSG_STD;
        f->time = (uint32_t)((now() - start_time) * 1000);
    }
    pthread_cond_broadcast(&received);
}

/* What the module does with a frame that reaches it. */
static void module_receive(int32_t id, const uint8_t *data, uint32_t dlc, uint32_t flags)
{
    if (!(flags & canMSG_STD))
        return;
    if (id == REQ_DATE_TIME_ID) {
        uint32_t seconds = (uint32_t)(module_seconds + (now() - module_set_at));
        uint8_t reply[4] = { seconds, seconds >> 8, seconds >> 16, seconds >> 24 };
        module_send(GET_DATE_TIME_ID, reply, 4);
    } else if (id == SET_DATE_TIME_ID && dlc >= 4) {
        module_seconds = data[0] | data[1] << 8 | data[2] << 16 | (uint32_t)data[3] << 24;
        module_set_at = now();
    }
}

void canInitializeLibrary(void)
{
    pthread_mutex_lock(&lock);
    if (!started) {
        started = 1;
        start_time = module_set_at = now();
        module_seconds = 0;
    }
    pthread_mutex_unlock(&lock);
}

int32_t canUnloadLibrary(void)
{
    pthread_mutex_lock(&lock);
    memset(handles, 0, sizeof handles);
    pthread_cond_broadcast(&received);
    pthread_mutex_unlock(&lock);
    return canOK;
}

int32_t canGetNumberOfChannels(int32_t *channelCount)
{
    *channelCount = 1;
    return canOK;
}

int32_t canGetChannelData(int32_t channel, int32_t item, void *buffer, size_t bufsize)
{
    if (channel != 0)
        return canERR_NOTFOUND;
    if (item != canCHANNELDATA_DEVDESCR_ASCII || bufsize == 0)
        return canERR_PARAM;
    strncpy(buffer, CHANNEL_NAME, bufsize - 1);
    ((char *)buffer)[bufsize - 1] = 0;
    return canOK;
}

int32_t canOpenChannel(int32_t channel, int32_t flags)
{
    /* A virtual channel opens only when the caller accepts virtual channels. */
    if (channel != 0 || !(flags & canOPEN_ACCEPT_VIRTUAL))
        return canERR_NOTFOUND;
    pthread_mutex_lock(&lock);
    int hnd = canERR_PARAM;
    for (int i = 0; i < MAX_HANDLES && hnd < 0; i++) {
        if (!handles[i].open) {
            memset(&handles[i], 0, sizeof handles[i]);
            handles[i].open = 1;
            hnd = i;
        }
    }
    pthread_mutex_unlock(&lock);
    return hnd;
}

int32_t canSetBusParams(int32_t hnd, int32_t freq, uint32_t tseg1, uint32_t tseg2, uint32_t sjw,
                        uint32_t noSamp, uint32_t syncmode)
{
    pthread_mutex_lock(&lock);
    handle_t *h = open_handle(hnd);
    if (h)
        h->freq = freq;
    pthread_mutex_unlock(&lock);
    return h ? canOK : canERR_INVHANDLE;
}

static int32_t set_on_bus(int32_t hnd, int on_bus)
{
    pthread_mutex_lock(&lock);
    handle_t *h = open_handle(hnd);
    if (h)
        h->on_bus = on_bus;
    pthread_mutex_unlock(&lock);
    return h ? canOK : canERR_INVHANDLE;
}

int32_t canBusOn(int32_t hnd)
{
    return set_on_bus(hnd, 1);
}

int32_t canBusOff(int32_t hnd)
{
    return set_on_bus(hnd, 0);
}

int32_t canClose(int32_t hnd)
{
    pthread_mutex_lock(&lock);
    handle_t *h = open_handle(hnd);
    if (h)
        memset(h, 0, sizeof *h);
    pthread_cond_broadcast(&received);
    pthread_mutex_unlock(&lock);
    return h ? canOK : canERR_INVHANDLE;
}

int32_t canFlushReceiveQueue(int32_t hnd)
{
    pthread_mutex_lock(&lock);
    handle_t *h = open_handle(hnd);
    if (h)
        h->count = 0;
    pthread_mutex_unlock(&lock);
    return h ? canOK : canERR_INVHANDLE;
}

/* Frames are put on the bus as they are written, so the transmit queue is always empty. */
int32_t canFlushTransmitQueue(int32_t hnd)
{
    pthread_mutex_lock(&lock);
    int32_t status = open_handle(hnd) ? canOK : canERR_INVHANDLE;
    pthread_mutex_unlock(&lock);
    return status;
}

int32_t canWrite(int32_t hnd, int32_t id, const void *msg, uint32_t dlc, uint32_t flag)
{
    if (dlc > 8)
        return canERR_PARAM;
    pthread_mutex_lock(&lock);
    handle_t *h = open_handle(hnd);
    if (h && h->on_bus && h->freq == canBITRATE_250K)
        module_receive(id, msg, dlc, flag);
    pthread_mutex_unlock(&lock);
    return h ? canOK : canERR_INVHANDLE;
}

int32_t canReadWait(int32_t hnd, int32_t *id, void *msg, uint32_t *dlc, uint32_t *flag, uint32_t *time,
                    uint32_t timeout)
{
    struct timespec deadline;
    clock_gettime(CLOCK_REALTIME, &deadline);
    deadline.tv_sec += timeout / 1000;
    deadline.tv_nsec += (long)(timeout % 1000) * 1000000;
    if (deadline.tv_nsec >= 1000000000) {
        deadline.tv_sec++;
        deadline.tv_nsec -= 1000000000;
    }

    pthread_mutex_lock(&lock);
    handle_t *h;
    while ((h = open_handle(hnd)) && h->count == 0) {
        if (pthread_cond_timedwait(&received, &lock, &deadline) != 0)
            break;
    }
    int32_t status = !h ? canERR_INVHANDLE : h->count == 0 ? canERR_NOMSG : canOK;
    if (status == canOK) {
        frame_t *f = &h->queue[h->head];
        h->head = (h->head + 1) % QUEUE_SIZE;
        h->count--;
        *id = f->id;
        memcpy(msg, f->data, f->dlc);
        *dlc = f->dlc;
        *flag = f->flags;
        *time = f->time;
    }
    pthread_mutex_unlock(&lock);
    return status;
}
