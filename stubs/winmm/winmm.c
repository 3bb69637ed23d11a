/*
 * Stand-in for the sound device behind winmm's waveOut, which these machines lack.
 * It has the functions that mywin32wavOut.win32wavOut declares and nothing more.
 * One device: written headers are queued and played in order by a thread, at the
 * real-time pace of the format's bytes per second. Each block's bytes are appended
 * to the raw PCM file named by the environment variable WINMM_CAPTURE (read when
 * the device is opened; nothing is written when it is unset), then the header is
 * marked done and handed back through the CALLBACK_FUNCTION callback. The thread
 * runs only while headers are queued, so no idle thread that the callback has
 * taken into Mono keeps the process from ending.
 * waveOutClose stops the thread but sends no MM_WOM_CLOSE: the caller that
 * myWavPlayer reaches is win32wavOut's finalizer, and Mono holds a callback
 * delegate's target by a weak handle that is cleared before finalizers run, so
 * that callback would run with a null this and end the process.
 * A waveOut function called inside the callback, which the platform forbids
 * (it may deadlock there), returns MMSYSERR_HANDLEBUSY and does nothing.
 * Types and structures follow winmm's documented ones: MMRESULT is 32 bits,
 * DWORD_PTR fields and arguments are pointer-sized, mmsystem.h packs to 1 byte.
 */
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define MMSYSERR_NOERROR 0
#define MMSYSERR_BADDEVICEID 2
#define MMSYSERR_INVALHANDLE 5
#define MMSYSERR_NOMEM 7
#define MMSYSERR_INVALPARAM 11
#define MMSYSERR_HANDLEBUSY 12
#define WAVERR_UNPREPARED 34
#define WAVE_MAPPER 0xFFFFFFFFu
#define CALLBACK_TYPEMASK 0x00070000u
#define CALLBACK_FUNCTION 0x00030000u
#define WHDR_DONE 0x01u
#define WHDR_PREPARED 0x02u
#define WHDR_INQUEUE 0x10u
#define MM_WOM_OPEN 955
#define MM_WOM_DONE 957
#define MAX_QUEUE 256

typedef uint32_t MMRESULT;

#pragma pack(push, 1)
typedef struct wavehdr_tag {
    char *lpData;
    uint32_t dwBufferLength;
    uint32_t dwBytesRecorded;
    uintptr_t dwUser;
    uint32_t dwFlags;
    uint32_t dwLoops;
    struct wavehdr_tag *lpNext;
    uintptr_t reserved;
} WAVEHDR;

typedef struct {
    uint16_t wFormatTag;
    uint16_t nChannels;
    uint32_t nSamplesPerSec;
    uint32_t nAvgBytesPerSec;
    uint16_t nBlockAlign;
    uint16_t wBitsPerSample;
    uint16_t cbSize;
} WAVEFORMATEX;

typedef struct {
    uint16_t wMid;
    uint16_t wPid;
    uint32_t vDriverVersion;
    char szPname[32];
    uint32_t dwFormats;
    uint16_t wChannels;
    uint16_t wReserved1;
    uint32_t dwSupport;
} WAVEOUTCAPS;
#pragma pack(pop)

typedef void (*WaveOutProc)(void *hwo, uint32_t msg, uintptr_t instance, uintptr_t param1, uintptr_t param2);

typedef struct {
    WAVEFORMATEX fmt;
    WaveOutProc proc;
    uintptr_t user;
    char *capture;
    pthread_t thread;
    pthread_mutex_t lock;
    pthread_cond_t cond;
    WAVEHDR *queue[MAX_QUEUE];
    int head, count;
    unsigned long reset_count;
    int running, joinable, closing;
} Device;

static __thread int in_callback;

static void notify(Device *d, uint32_t msg, WAVEHDR *hdr)
{
    if (d->proc != NULL) {
        in_callback = 1;
        d->proc(d, msg, d->user, (uintptr_t)hdr, 0);
        in_callback = 0;
    }
}

static void hand_back(Device *d, WAVEHDR *hdr)
{
    hdr->dwFlags = (hdr->dwFlags & ~WHDR_INQUEUE) | WHDR_DONE;
    notify(d, MM_WOM_DONE, hdr);
}

static void add_ns(struct timespec *t, uint64_t ns)
{
    ns += (uint64_t)t->tv_nsec;
    t->tv_sec += (time_t)(ns / 1000000000u);
    t->tv_nsec = (long)(ns % 1000000000u);
}

static void *play_thread(void *arg)
{
    Device *d = arg;
    struct timespec next;
    clock_gettime(CLOCK_MONOTONIC, &next);
    pthread_mutex_lock(&d->lock);
    while (!d->closing && d->count > 0) {
        WAVEHDR *hdr = d->queue[d->head];
        unsigned long resets = d->reset_count;
        struct timespec end = next;
        if (d->fmt.nAvgBytesPerSec > 0)
            add_ns(&end, (uint64_t)hdr->dwBufferLength * 1000000000u / d->fmt.nAvgBytesPerSec);
        int rc = 0;
        while (rc != ETIMEDOUT && !d->closing && d->reset_count == resets)
            rc = pthread_cond_timedwait(&d->cond, &d->lock, &end);
        if (d->closing || d->reset_count != resets) {
            clock_gettime(CLOCK_MONOTONIC, &next);
            continue;
        }
        d->head = (d->head + 1) % MAX_QUEUE;
        d->count--;
        next = end;
        pthread_mutex_unlock(&d->lock);
        if (d->capture != NULL) {
            FILE *f = fopen(d->capture, "ab");
            if (f != NULL) {
                fwrite(hdr->lpData, 1, hdr->dwBufferLength, f);
                fclose(f);
            }
        }
        /* The lock is free here, so the callback may write the header again. */
        hand_back(d, hdr);
        pthread_mutex_lock(&d->lock);
    }
    d->running = 0;
    pthread_mutex_unlock(&d->lock);
    return NULL;
}

uint32_t waveOutGetNumDevs(void)
{
    return 1;
}

MMRESULT waveOutGetDevCaps(uint32_t id, WAVEOUTCAPS *caps, uint32_t size)
{
    WAVEOUTCAPS c;
    if (id != 0 && id != WAVE_MAPPER)
        return MMSYSERR_BADDEVICEID;
    if (caps == NULL)
        return MMSYSERR_INVALPARAM;
    memset(&c, 0, sizeof c);
    strcpy(c.szPname, "Stand-in wave output");
    c.wChannels = 2;
    memcpy(caps, &c, size < sizeof c ? size : sizeof c);
    return MMSYSERR_NOERROR;
}

MMRESULT waveOutOpen(Device **phwo, uint32_t id, const WAVEFORMATEX *fmt, WaveOutProc proc, uintptr_t instance, uint32_t flags)
{
    Device *d;
    pthread_condattr_t attr;
    const char *capture = getenv("WINMM_CAPTURE");
    if (id != 0 && id != WAVE_MAPPER)
        return MMSYSERR_BADDEVICEID;
    if (phwo == NULL || fmt == NULL)
        return MMSYSERR_INVALPARAM;
    d = calloc(1, sizeof *d);
    if (d == NULL)
        return MMSYSERR_NOMEM;
    d->fmt = *fmt;
    d->proc = (flags & CALLBACK_TYPEMASK) == CALLBACK_FUNCTION ? proc : NULL;
    d->user = instance;
    d->capture = capture != NULL && *capture != '\0' ? strdup(capture) : NULL;
    pthread_mutex_init(&d->lock, NULL);
    pthread_condattr_init(&attr);
    pthread_condattr_setclock(&attr, CLOCK_MONOTONIC);
    pthread_cond_init(&d->cond, &attr);
    pthread_condattr_destroy(&attr);
    *phwo = d;
    notify(d, MM_WOM_OPEN, NULL);
    return MMSYSERR_NOERROR;
}

static MMRESULT check_handle(Device *d)
{
    if (in_callback)
        return MMSYSERR_HANDLEBUSY;
    return d == NULL ? MMSYSERR_INVALHANDLE : MMSYSERR_NOERROR;
}

static MMRESULT check_header(Device *d, WAVEHDR *hdr, uint32_t size)
{
    MMRESULT err = check_handle(d);
    if (err != MMSYSERR_NOERROR)
        return err;
    if (hdr == NULL || size < sizeof(WAVEHDR))
        return MMSYSERR_INVALPARAM;
    return MMSYSERR_NOERROR;
}

MMRESULT waveOutPrepareHeader(Device *d, WAVEHDR *hdr, uint32_t size)
{
    MMRESULT err = check_header(d, hdr, size);
    if (err != MMSYSERR_NOERROR)
        return err;
    hdr->dwFlags |= WHDR_PREPARED;
    return MMSYSERR_NOERROR;
}

MMRESULT waveOutUnprepareHeader(Device *d, WAVEHDR *hdr, uint32_t size)
{
    MMRESULT err = check_header(d, hdr, size);
    if (err != MMSYSERR_NOERROR)
        return err;
    hdr->dwFlags &= ~WHDR_PREPARED;
    return MMSYSERR_NOERROR;
}

MMRESULT waveOutWrite(Device *d, WAVEHDR *hdr, uint32_t size)
{
    MMRESULT err = check_header(d, hdr, size);
    if (err != MMSYSERR_NOERROR)
        return err;
    if (!(hdr->dwFlags & WHDR_PREPARED))
        return WAVERR_UNPREPARED;
    pthread_mutex_lock(&d->lock);
    if (d->count == MAX_QUEUE) {
        pthread_mutex_unlock(&d->lock);
        return MMSYSERR_NOMEM;
    }
    hdr->dwFlags = (hdr->dwFlags & ~WHDR_DONE) | WHDR_INQUEUE;
    d->queue[(d->head + d->count) % MAX_QUEUE] = hdr;
    d->count++;
    if (!d->running) {
        /* The thread before has seen an empty queue and is ending. */
        if (d->joinable)
            pthread_join(d->thread, NULL);
        d->joinable = d->running = pthread_create(&d->thread, NULL, play_thread, d) == 0;
    }
    pthread_cond_signal(&d->cond);
    pthread_mutex_unlock(&d->lock);
    return MMSYSERR_NOERROR;
}

MMRESULT waveOutReset(Device *d)
{
    WAVEHDR *taken[MAX_QUEUE];
    int n, i;
    MMRESULT err = check_handle(d);
    if (err != MMSYSERR_NOERROR)
        return err;
    pthread_mutex_lock(&d->lock);
    n = d->count;
    for (i = 0; i < n; i++)
        taken[i] = d->queue[(d->head + i) % MAX_QUEUE];
    d->head = 0;
    d->count = 0;
    d->reset_count++;
    pthread_cond_signal(&d->cond);
    pthread_mutex_unlock(&d->lock);
    for (i = 0; i < n; i++)
        hand_back(d, taken[i]);
    return MMSYSERR_NOERROR;
}

MMRESULT waveOutClose(Device *d)
{
    MMRESULT err = check_handle(d);
    if (err != MMSYSERR_NOERROR)
        return err;
    pthread_mutex_lock(&d->lock);
    d->closing = 1;
    pthread_cond_signal(&d->cond);
    pthread_mutex_unlock(&d->lock);
    if (d->joinable)
        pthread_join(d->thread, NULL);
    pthread_mutex_destroy(&d->lock);
    pthread_cond_destroy(&d->cond);
    free(d->capture);
    free(d);
    return MMSYSERR_NOERROR;
}
