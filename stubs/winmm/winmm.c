/*
 * Stand-in for the multimedia timer functions of winmm.dll that the program calls through
 * Interop/ECATMST.cs, so that its timers run on Linux: timeSetEvent starts a thread that calls the
 * callback after the delay, once (TIME_ONESHOT) or every delay milliseconds (TIME_PERIODIC);
 * timeKillEvent stops it and waits for a running callback to return.
 *
 * Built by gcc in the test build (tests/EvmenexEtherCAT.Tests) as winmm.dll.so.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <time.h>

#define TIME_PERIODIC 1
#define TIMERR_NOERROR 0
#define MMSYSERR_INVALPARAM 11
#define MAX_TIMERS 64

typedef void (*TimerCallback)(uint32_t id, uint32_t msg, uintptr_t user, uintptr_t dw1, uintptr_t dw2);

typedef struct
{
    uint32_t id;
    uint32_t delay;
    TimerCallback callback;
    uintptr_t user;
    int periodic;
    volatile int stop;
    pthread_t thread;
} Timer;

static pthread_mutex_t timersLock = PTHREAD_MUTEX_INITIALIZER;
static Timer *timers[MAX_TIMERS];
static uint32_t nextId = 1;

static void *run(void *arg)
{
    Timer *t = arg;
    struct timespec next;
    clock_gettime(CLOCK_MONOTONIC, &next);
    do
    {
        next.tv_nsec += (long)t->delay * 1000000L;
        next.tv_sec += next.tv_nsec / 1000000000L;
        next.tv_nsec %= 1000000000L;
        clock_nanosleep(CLOCK_MONOTONIC, TIMER_ABSTIME, &next, NULL);
        if (!t->stop)
            t->callback(t->id, 0, t->user, 0, 0);
    } while (t->periodic && !t->stop);
    if (!t->periodic)
    {
        /* A one-shot timer ends after its callback, unless timeKillEvent already took it. */
        int owned = 0;
        pthread_mutex_lock(&timersLock);
        for (int slot = 0; slot < MAX_TIMERS; slot++)
        {
            if (timers[slot] == t)
            {
                timers[slot] = NULL;
                owned = 1;
            }
        }
        pthread_mutex_unlock(&timersLock);
        if (owned)
        {
            pthread_detach(pthread_self());
            free(t);
        }
    }
    return NULL;
}

uint32_t timeSetEvent(uint32_t delay, uint32_t resolution, TimerCallback callback, uintptr_t user, uint32_t flags)
{
    (void)resolution;
    Timer *t = calloc(1, sizeof(Timer));
    t->delay = delay;
    t->callback = callback;
    t->user = user;
    t->periodic = (flags & TIME_PERIODIC) != 0;
    pthread_mutex_lock(&timersLock);
    int slot = 0;
    while (slot < MAX_TIMERS && timers[slot] != NULL)
        slot++;
    if (slot == MAX_TIMERS || callback == NULL)
    {
        pthread_mutex_unlock(&timersLock);
        free(t);
        return 0;
    }
    t->id = nextId++;
    timers[slot] = t;
    pthread_create(&t->thread, NULL, run, t);
    pthread_mutex_unlock(&timersLock);
    return t->id;
}

uint32_t timeKillEvent(uint32_t id)
{
    Timer *t = NULL;
    pthread_mutex_lock(&timersLock);
    for (int slot = 0; slot < MAX_TIMERS; slot++)
    {
        if (timers[slot] != NULL && timers[slot]->id == id)
        {
            t = timers[slot];
            timers[slot] = NULL;
        }
    }
    pthread_mutex_unlock(&timersLock);
    if (t == NULL)
        return MMSYSERR_INVALPARAM;
    t->stop = 1;
    if (pthread_equal(t->thread, pthread_self()))
    {
        /* Killed from its own callback: the thread ends when the callback returns. */
        pthread_detach(t->thread);
        return TIMERR_NOERROR;
    }
    pthread_join(t->thread, NULL);
    free(t);
    return TIMERR_NOERROR;
}
