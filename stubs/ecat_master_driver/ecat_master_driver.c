/*
 * Stand-in for ecat_master_driver.dll, the EtherCAT master library that the program calls through
 * Interop/ECATMST.cs. It simulates a plain bus of servo drives that match the program's
 * ESI/EtherCATServo.xml: a network adapter list, slave enumeration, AL states, a store of SDO
 * objects per slave, process data, a CiA 402 drive model per axis, the drive's auto tuning and
 * firmware download over FoE. It exports only the
 * functions the program calls, plus
 * standin_* functions through which tests set up other buses and faults; the program never calls
 * those.
 *
 * FoE: a drive takes a firmware file only in Boot, in packets of its FoE frame length (244 bytes,
 * as ESI/EtherCATServo.xml gives it) less 12 bytes of header. A firmware file for the simulated
 * drives carries its password in its first four bytes (little-endian); a download with another
 * password is refused.
 *
 * Built by gcc in the test build (tests/EvmenexEtherCAT.Tests) as ecat_master_driver.dll.so.
 */
#include <pthread.h>
#include <stdint.h>
#include <math.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>

#define MAX_SLAVES 16
#define MAX_OBJECTS 192

/* AL states */
#define STATE_INIT 1
#define STATE_PRE_OP 2
#define STATE_BOOT 3
#define STATE_SAFE_OP 4
#define STATE_OP 8

/* SDO abort codes (CiA 301) */
#define ABORT_TIMEOUT 0x05040000
#define ABORT_READ_ONLY 0x06010002
#define ABORT_NO_OBJECT 0x06020000
#define ABORT_LENGTH_HIGH 0x06070012
#define ABORT_LENGTH_LOW 0x06070013
#define ABORT_NO_SUBINDEX 0x06090011
#define ABORT_CANNOT_STORE 0x08000020

/* FoE error codes */
#define FOE_WRONG_PASSWORD 0x8002
#define FOE_BOOTSTRAP_ONLY 0x8008
#define FOE_NOT_ACCESSIBLE 0x8009
#define FOE_PAYLOAD (244 - 12)

#define VENDOR_ID 0x4321
#define MAX_AXES 2

/* Seconds of drive time per process data exchange (the program's 20 ms refresh). */
#define CYCLE 0.02

typedef struct { int wkc; int abort_code; } Ret;

#pragma pack(push, 1)
typedef struct
{
    uint16_t statusword;
    int32_t actual_position;
    int32_t actual_velocity;
    int16_t actual_torque;
    int8_t modes_of_oper_disp;
    uint32_t digital_inputs;
} PdoInput;

typedef struct
{
    uint16_t controlword;
    int32_t target_position;
    int32_t target_velocity;
    int16_t target_torque;
    int8_t modes_of_oper;
} PdoOutput;
#pragma pack(pop)

/* One object of the dictionary: index, sub-index, size in bytes, read-only flag, default value. */
typedef struct { uint16_t index; uint8_t sub; uint8_t size; uint8_t ro; long long def; } ObjectDef;

/* The object groups below follow ESI/EtherCATServo.xml. */
static const ObjectDef commonObjects[] = {
    {0x1000, 0, 4, 1, 131474}, {0x1010, 0, 1, 1, 1}, {0x1010, 1, 4, 0, 0}, {0x1011, 0, 1, 1, 1},
    {0x1011, 1, 4, 0, 0}, {0x1018, 0, 1, 1, 4}, {0x1018, 1, 4, 1, 17185}, {0x1018, 2, 4, 1, 0},
    {0x1018, 3, 4, 1, 1}, {0x1018, 4, 4, 1, 0},
    {0, 0, 0, 0, 0}
};

static const ObjectDef rs232UnitObjects[] = {
    {0x2004, 0, 4, 0, 100}, {0x2256, 0, 4, 0, 0}, {0x2257, 0, 4, 0, 0}, {0x2258, 0, 4, 1, 0},
    {0x2259, 0, 4, 1, 0}, {0x2260, 0, 4, 0, 3000}, {0x2261, 0, 4, 0, 0}, {0x2262, 0, 4, 0, 0},
    {0x2263, 0, 4, 0, 0}, {0x2431, 0, 4, 0, 10}, {0x2520, 0, 4, 0, 0}, {0x2604, 0, 4, 0, 100},
    {0x2625, 0, 4, 0, 100}, {0x3100, 0, 1, 1, 3}, {0x3100, 1, 4, 1, 2}, {0x3100, 2, 4, 1, 4},
    {0x3100, 3, 4, 1, 3}, {0x5501, 0, 1, 1, 22}, {0x5501, 16, 4, 1, 0}, {0x5501, 17, 4, 1, 0},
    {0x5501, 18, 4, 1, 0}, {0x5501, 19, 4, 1, 0}, {0x5501, 20, 4, 1, 0}, {0x5501, 21, 4, 1, 0},
    {0x5501, 22, 4, 1, 0},
    {0, 0, 0, 0, 0}
};

static const ObjectDef rs232AxisObjects[] = {
    {0x2539, 0, 2, 0, 100}, {0x2661, 0, 2, 0, 2}, {0x5012, 0, 1, 1, 4}, {0x5012, 1, 2, 0, 0},
    {0x5012, 2, 2, 0, 0}, {0x5012, 3, 2, 0, 0}, {0x5012, 4, 2, 0, 0},
    {0, 0, 0, 0, 0}
};

static const ObjectDef gmdUnitObjects[] = {
    {0x2000, 0, 1, 1, 52}, {0x2000, 52, 4, 0, 0}, {0x2005, 0, 1, 1, 2}, {0x2005, 2, 4, 1, 0},
    {0x2010, 0, 1, 1, 20}, {0x2010, 20, 4, 0, 10}, {0x2021, 0, 1, 1, 38},
    {0x2021, 4, 4, 0, 100}, {0x2021, 13, 4, 0, 0}, {0x2021, 14, 4, 0, 0}, {0x2021, 15, 4, 1, 0},
    {0x2021, 16, 4, 1, 0}, {0x2021, 17, 4, 0, 3000}, {0x2021, 18, 4, 0, 0},
    {0x2021, 19, 4, 0, 0}, {0x2021, 27, 4, 0, 0}, {0x2021, 33, 4, 1, 0}, {0x2021, 34, 4, 1, 0},
    {0x2021, 35, 4, 1, 0}, {0x2021, 36, 4, 1, 0}, {0x2021, 37, 4, 1, 0}, {0x2021, 38, 4, 1, 0},
    {0x2030, 0, 1, 1, 16}, {0x2030, 10, 2, 0, 100}, {0x2030, 16, 2, 0, 0},
    {0x2047, 0, 1, 1, 30}, {0x2047, 26, 4, 0, 100}, {0x2047, 30, 4, 0, 100},
    {0x20A2, 0, 1, 1, 4}, {0x20A2, 1, 4, 1, 1}, {0x20A2, 4, 4, 1, 1}, {0x2520, 0, 4, 0, 0},
    {0, 0, 0, 0, 0}
};

static const ObjectDef cia402Objects[] = {
    {0x6040, 0, 2, 0, 0}, {0x6041, 0, 2, 1, 592}, {0x6060, 0, 1, 0, 1}, {0x6061, 0, 1, 1, 1},
    {0x6062, 0, 4, 1, 0}, {0x6064, 0, 4, 1, 0}, {0x6065, 0, 4, 0, 100000},
    {0x6066, 0, 2, 0, 100}, {0x6067, 0, 4, 0, 10}, {0x6068, 0, 2, 0, 10}, {0x606B, 0, 4, 1, 0},
    {0x606C, 0, 4, 1, 0}, {0x6071, 0, 2, 0, 0}, {0x6072, 0, 2, 0, 3000},
    {0x6073, 0, 2, 0, 3000}, {0x6074, 0, 2, 1, 0}, {0x6077, 0, 2, 1, 0}, {0x607A, 0, 4, 0, 0},
    {0x607C, 0, 4, 0, 0}, {0x607D, 0, 1, 1, 2}, {0x607D, 1, 4, 0, -2147483648},
    {0x607D, 2, 4, 0, 2147483647}, {0x607E, 0, 1, 0, 0}, {0x607F, 0, 4, 0, 1000000},
    {0x6080, 0, 4, 0, 3000}, {0x6081, 0, 4, 0, 100000}, {0x6082, 0, 4, 0, 0},
    {0x6083, 0, 4, 0, 1000000}, {0x6084, 0, 4, 0, 1000000}, {0x6085, 0, 4, 0, 2000000},
    {0x6087, 0, 4, 0, 1000}, {0x6098, 0, 1, 0, 1}, {0x6099, 0, 1, 1, 2},
    {0x6099, 1, 4, 0, 50000}, {0x6099, 2, 4, 0, 5000}, {0x609A, 0, 4, 0, 1000000},
    {0x60C5, 0, 4, 0, 10000000}, {0x60C6, 0, 4, 0, 10000000}, {0x60F4, 0, 4, 1, 0},
    {0x60FD, 0, 4, 1, 0}, {0x60FF, 0, 4, 0, 0}, {0x6502, 0, 4, 1, 45},
    {0, 0, 0, 0, 0}
};

typedef struct
{
    uint32_t productCode;
    const char *name;
    int axes;
    int gmd;
} Product;

static const Product products[] =
{
    { 0x0281, "ES1", 1, 0 },
    { 0x0283, "ES2", 2, 0 },
    { 0x0481, "EG1", 1, 1 },
};

typedef struct
{
    uint16_t index;
    uint8_t sub;
    uint8_t size;
    uint8_t ro;
    uint8_t value[4];
} Entry;

/* CiA 402 power states */
enum { SWITCH_ON_DISABLED, READY_TO_SWITCH_ON, SWITCHED_ON, OPERATION_ENABLED, QUICK_STOP_ACTIVE, FAULT };

typedef struct
{
    int power;
    uint16_t lastControlword;
    double position;
    double velocity;
    double torque;
    double setPoint;
    int moving;
    int homing;
    int homed;
} Axis;

typedef struct
{
    uint32_t productCode;
    char name[32];
    int axes;
    int gmd;
    int online;
    int state;
    int count;
    Entry entries[MAX_OBJECTS];
    Axis axis[MAX_AXES];
    int tuningStart;
} Slave;

static pthread_mutex_t busLock = PTHREAD_MUTEX_INITIALIZER;
static Slave slaves[MAX_SLAVES];
static int slaveCount = -1;
static int isOpen;
static long cycles;

static void setValue(Entry *e, long long value)
{
    for (int i = 0; i < 4; i++)
        e->value[i] = i < e->size ? (uint8_t)(value >> (8 * i)) : 0;
}

static long long getValue(const Entry *e)
{
    uint32_t raw = 0;
    for (int i = 0; i < e->size; i++)
        raw |= (uint32_t)e->value[i] << (8 * i);
    return raw;
}

static long long getSigned(const Entry *e)
{
    long long raw = getValue(e);
    long long sign = 1LL << (8 * e->size - 1);
    return (raw ^ sign) - sign;
}

static void addObjects(Slave *s, const ObjectDef *defs, int offset)
{
    for (; defs->size != 0 && s->count < MAX_OBJECTS; defs++)
    {
        Entry *e = &s->entries[s->count++];
        e->index = (uint16_t)(defs->index + offset);
        e->sub = defs->sub;
        e->size = defs->size;
        e->ro = defs->ro;
        setValue(e, defs->def);
    }
}

static Entry *findEntry(Slave *s, int index, int sub, int *abortCode)
{
    int indexFound = 0;
    for (int i = 0; i < s->count; i++)
    {
        if (s->entries[i].index == index)
        {
            indexFound = 1;
            if (s->entries[i].sub == sub)
                return &s->entries[i];
        }
    }
    *abortCode = indexFound ? ABORT_NO_SUBINDEX : ABORT_NO_OBJECT;
    return NULL;
}

static Entry *entry(Slave *s, int index, int sub)
{
    int abortCode;
    return findEntry(s, index, sub, &abortCode);
}

/* Sets up slave n (0-based) as a drive with the given product code; unknown codes get only the
 * communication objects. */
static void setupSlave(int n, uint32_t productCode)
{
    Slave *s = &slaves[n];
    memset(s, 0, sizeof(*s));
    s->productCode = productCode;
    s->axes = 1;
    snprintf(s->name, sizeof(s->name), "SLAVE%d", n + 1);
    for (size_t p = 0; p < sizeof(products) / sizeof(products[0]); p++)
    {
        if (products[p].productCode == productCode)
        {
            snprintf(s->name, sizeof(s->name), "%s", products[p].name);
            s->axes = products[p].axes;
            s->gmd = products[p].gmd;
        }
    }
    s->online = 1;
    addObjects(s, commonObjects, 0);
    setValue(entry(s, 0x1018, 2), productCode);
    if (productCode == 0x0281 || productCode == 0x0283)
    {
        addObjects(s, rs232UnitObjects, 0);
        for (int a = 0; a < s->axes; a++)
            addObjects(s, rs232AxisObjects, 0x800 * a);
    }
    else if (productCode == 0x0481)
    {
        addObjects(s, gmdUnitObjects, 0);
    }
    if (productCode == 0x0281 || productCode == 0x0283 || productCode == 0x0481)
    {
        for (int a = 0; a < s->axes; a++)
            addObjects(s, cia402Objects, 0x800 * a);
    }
}

static void configureBus(int count, const uint32_t *productCodes)
{
    isOpen = 0;
    slaveCount = count < MAX_SLAVES ? count : MAX_SLAVES;
    for (int n = 0; n < slaveCount; n++)
        setupSlave(n, productCodes[n]);
}

/* The bus the program finds unless a test sets up another: a single-axis and a two-axis drive. */
static void ensureBus(void)
{
    if (slaveCount < 0)
    {
        const uint32_t codes[] = { 0x0281, 0x0283 };
        configureBus(2, codes);
    }
}

/* Slave by 1-based number, or NULL when it is not on an open bus. */
static Slave *reachable(int number)
{
    ensureBus();
    if (!isOpen || number < 1 || number > slaveCount || !slaves[number - 1].online)
        return NULL;
    return &slaves[number - 1];
}

/* ---- adapters, connection, slave information, AL states ---- */

void GetNetworkAdapter(char *buf)
{
    strcpy(buf, "sim0 (simulated EtherCAT bus)*sim1 (no slaves)*");
}

uint16_t ec_connect_extern(int slave, int adapter, char *buf)
{
    (void)slave;
    pthread_mutex_lock(&busLock);
    ensureBus();
    int found = 0;
    buf[0] = '\0';
    if (adapter == 0)
    {
        isOpen = 1;
        /* A line topology: enumeration stops at the first slave that is off the bus. */
        for (; found < slaveCount && slaves[found].online; found++)
        {
            slaves[found].state = STATE_INIT;
            strcat(buf, slaves[found].name);
            strcat(buf, "*");
        }
    }
    pthread_mutex_unlock(&busLock);
    return (uint16_t)found;
}

int ec_close_socket(void)
{
    pthread_mutex_lock(&busLock);
    isOpen = 0;
    pthread_mutex_unlock(&busLock);
    return 1;
}

uint16_t ec_GetSlvInfo(int number, int param, uint8_t *buf)
{
    pthread_mutex_lock(&busLock);
    Slave *s = reachable(number);
    uint32_t value = 0;
    memset(buf, 0, 50);
    if (s != NULL)
    {
        switch (param)
        {
        case 0: /* Name */
            snprintf((char *)buf, 50, "%s", s->name);
            break;
        case 4: /* State */
            value = (uint32_t)s->state;
            break;
        case 7: /* ManufacturerId */
            value = VENDOR_ID;
            break;
        case 8: /* TypeId */
            value = s->productCode;
            break;
        }
        if (param != 0)
            memcpy(buf, &value, sizeof(value));
    }
    pthread_mutex_unlock(&busLock);
    return s != NULL;
}

int ec_slaves_state(void)
{
    pthread_mutex_lock(&busLock);
    int online = 0;
    for (int n = 1; n <= slaveCount; n++)
        online += reachable(n) != NULL;
    pthread_mutex_unlock(&busLock);
    return online;
}

/* One AL state transition as the EtherCAT state machine allows it: Init from anywhere, then one
 * step up or any step down; Boot only from Init. Returns the state reached. */
static int requestState(Slave *s, int req)
{
    int cur = s->state;
    int allowed =
        req == STATE_INIT ||
        (req == STATE_PRE_OP && cur != STATE_BOOT) ||
        (req == STATE_SAFE_OP && (cur == STATE_PRE_OP || cur == STATE_SAFE_OP || cur == STATE_OP)) ||
        (req == STATE_OP && (cur == STATE_SAFE_OP || cur == STATE_OP)) ||
        (req == STATE_BOOT && (cur == STATE_INIT || cur == STATE_BOOT));
    if (allowed)
        s->state = req;
    return s->state;
}

int ec_sm_request_state_extern(int number, int req)
{
    pthread_mutex_lock(&busLock);
    int reached = 0;
    if (number == 0)
    {
        reached = req;
        for (int n = 1; n <= slaveCount; n++)
        {
            Slave *s = reachable(n);
            if (s != NULL && requestState(s, req) != req)
                reached = s->state;
        }
    }
    else
    {
        Slave *s = reachable(number);
        if (s != NULL)
            reached = requestState(s, req);
    }
    pthread_mutex_unlock(&busLock);
    return reached;
}

int ec_sm_request_state_boot_extern(int number)
{
    return ec_sm_request_state_extern(number, STATE_BOOT);
}

/* ---- SDO ---- */

/* Rs232 drives take the signatures "save"/"load", Gmd drives the reversed ones. */
static uint32_t signature(const Slave *s, int index)
{
    if (index == 0x1010)
        return s->gmd ? 0x73617665 : 0x65766173;
    return s->gmd ? 0x6C6F6164 : 0x64616F6C;
}

/* A restore sets every writable object back to its default. */
static void restoreDefaults(Slave *s)
{
    Slave fresh;
    memcpy(&fresh, s, sizeof(fresh));
    setupSlave((int)(s - slaves), s->productCode);
    for (int i = 0; i < s->count; i++)
        if (s->entries[i].ro)
            memcpy(&s->entries[i], &fresh.entries[i], sizeof(Entry));
    s->online = fresh.online;
    s->state = fresh.state;
}

Ret ec_read_via_SDO_ex(int number, int index, int sub, int *size, uint8_t *buf)
{
    Ret ret = { 0, ABORT_TIMEOUT };
    pthread_mutex_lock(&busLock);
    Slave *s = reachable(number);
    if (s != NULL)
    {
        Entry *e = findEntry(s, index, sub, &ret.abort_code);
        if (e != NULL && *size < e->size)
        {
            ret.abort_code = ABORT_LENGTH_HIGH;
        }
        else if (e != NULL)
        {
            memcpy(buf, e->value, e->size);
            *size = e->size;
            ret.wkc = 1;
            ret.abort_code = 0;
        }
    }
    pthread_mutex_unlock(&busLock);
    return ret;
}

Ret ec_write_via_SDO_ex(int number, int index, int sub, int size, const uint8_t *buf)
{
    Ret ret = { 0, ABORT_TIMEOUT };
    pthread_mutex_lock(&busLock);
    Slave *s = reachable(number);
    Entry *e = s != NULL ? findEntry(s, index, sub, &ret.abort_code) : NULL;
    if (e != NULL)
    {
        if (e->ro)
            ret.abort_code = ABORT_READ_ONLY;
        else if (size > e->size)
            ret.abort_code = ABORT_LENGTH_HIGH;
        else if (size < e->size)
            ret.abort_code = ABORT_LENGTH_LOW;
        else
        {
            Entry written = *e;
            memcpy(written.value, buf, e->size);
            if ((index == 0x1010 || index == 0x1011) && sub == 1)
            {
                /* A store or restore command: the object reads back 1 once it is done. */
                if ((uint32_t)getValue(&written) != signature(s, index))
                {
                    ret.abort_code = ABORT_CANNOT_STORE;
                    pthread_mutex_unlock(&busLock);
                    return ret;
                }
                if (index == 0x1011)
                    restoreDefaults(s);
                e = entry(s, index, sub);
                setValue(e, 1);
            }
            else
            {
                *e = written;
            }
            ret.wkc = 1;
            ret.abort_code = 0;
        }
    }
    pthread_mutex_unlock(&busLock);
    return ret;
}

static long long readTyped(int number, uint16_t index, uint8_t sub, int isSigned)
{
    pthread_mutex_lock(&busLock);
    long long value = 0;
    Slave *s = reachable(number);
    Entry *e = s != NULL ? entry(s, index, sub) : NULL;
    if (e != NULL)
        value = isSigned ? getSigned(e) : getValue(e);
    pthread_mutex_unlock(&busLock);
    return value;
}

int32_t SdoReadInt32(int number, uint16_t index, uint8_t sub)
{
    return (int32_t)readTyped(number, index, sub, 1);
}

uint32_t SdoReadUInt32(int number, uint16_t index, uint8_t sub)
{
    return (uint32_t)readTyped(number, index, sub, 0);
}

/* ---- process data ---- */

int ec_send_processdata_extern(void)
{
    return 0;
}

int ec_receive_processdata_extern(void)
{
    pthread_mutex_lock(&busLock);
    int wkc = 0;
    for (int n = 1; n <= slaveCount; n++)
        wkc += reachable(n) != NULL ? 3 : 0;
    cycles++;
    pthread_mutex_unlock(&busLock);
    return wkc;
}

/* ---- CiA 402 drive model ---- */

static long long objectValue(Slave *s, int index, int isSigned)
{
    Entry *e = entry(s, index, 0);
    return e == NULL ? 0 : (isSigned ? getSigned(e) : getValue(e));
}

static void setObject(Slave *s, int index, long long value)
{
    Entry *e = entry(s, index, 0);
    if (e != NULL)
        setValue(e, value);
}

/* Moves value towards target by at most step. */
static double approach(double value, double target, double step)
{
    if (value < target)
        return value + step < target ? value + step : target;
    return value - step > target ? value - step : target;
}

/* The power state machine, driven by the controlword. */
static void powerStateMachine(Axis *a, uint16_t cw)
{
    int resetEdge = (cw & 0x80) && !(a->lastControlword & 0x80);
    if (a->power == FAULT)
    {
        if (resetEdge)
            a->power = SWITCH_ON_DISABLED;
        return;
    }
    if ((cw & 0x02) == 0)
        a->power = SWITCH_ON_DISABLED; /* disable voltage */
    else if ((cw & 0x06) == 0x02)
        a->power = a->power == OPERATION_ENABLED || a->power == QUICK_STOP_ACTIVE ? QUICK_STOP_ACTIVE : SWITCH_ON_DISABLED;
    else if (a->power == QUICK_STOP_ACTIVE)
        ; /* left only by disabling the voltage */
    else if ((cw & 0x07) == 0x06)
        a->power = READY_TO_SWITCH_ON; /* shutdown */
    else if ((cw & 0x0F) == 0x07 && a->power != SWITCH_ON_DISABLED)
        a->power = SWITCHED_ON;
    else if ((cw & 0x0F) == 0x0F && a->power != SWITCH_ON_DISABLED)
        a->power = OPERATION_ENABLED;
}

/* One cycle of axis a at index offset o: power state, the mode of operation, the monitored
 * objects and the statusword. */
static void driveAxis(Slave *s, Axis *a, int o)
{
    uint16_t cw = (uint16_t)objectValue(s, 0x6040 + o, 0);
    int bit4Edge = (cw & 0x10) && !(a->lastControlword & 0x10);
    int halt = (cw & 0x100) != 0;
    powerStateMachine(a, cw);

    int mode = (int)objectValue(s, 0x6060 + o, 1);
    if (mode == 1 || mode == 3 || mode == 4 || mode == 6)
        setObject(s, 0x6061 + o, mode);
    mode = (int)objectValue(s, 0x6061 + o, 1);

    int enabled = a->power == OPERATION_ENABLED;
    uint16_t sw = 0;
    if (!enabled)
    {
        a->moving = a->homing = 0;
        a->velocity = approach(a->velocity, 0, objectValue(s, 0x6085 + o, 0) * CYCLE);
        a->torque = 0;
        sw |= 0x0400;
    }
    else if (mode == 1)
    {
        /* Profile position: a rising edge of bit 4 takes a new set-point, absolute unless
         * bit 6 asks for a relative one. */
        if (bit4Edge && !halt)
        {
            double target = (double)objectValue(s, 0x607A + o, 1);
            a->setPoint = (cw & 0x40) ? a->position + target : target;
            a->moving = 1;
        }
        if (a->moving && !halt)
        {
            double speed = (double)objectValue(s, 0x6081 + o, 0);
            double next = approach(a->position, a->setPoint, speed * CYCLE);
            a->velocity = (next - a->position) / CYCLE;
            a->position = next;
            a->moving = a->position != a->setPoint;
        }
        else
        {
            a->velocity = 0;
        }
        sw |= a->moving ? 0 : 0x0400;
        sw |= (cw & 0x10) ? 0x1000 : 0x8000;
    }
    else if (mode == 3)
    {
        /* Profile velocity */
        double target = halt ? 0 : (double)objectValue(s, 0x60FF + o, 1);
        double rate = (double)objectValue(s, fabs(target) > fabs(a->velocity) ? 0x6083 + o : 0x6084 + o, 0);
        a->velocity = approach(a->velocity, target, rate * CYCLE);
        a->position += a->velocity * CYCLE;
        sw |= a->velocity == target ? 0x0400 : 0;
        sw |= a->velocity == 0 ? 0x1000 : 0;
    }
    else if (mode == 4)
    {
        /* Profile torque */
        double target = halt ? 0 : (double)objectValue(s, 0x6071 + o, 1);
        a->torque = approach(a->torque, target, objectValue(s, 0x6087 + o, 0) * CYCLE);
        sw |= a->torque == target ? 0x0400 : 0;
        sw |= target == 0 ? 0x1000 : 0;
    }
    else if (mode == 6)
    {
        /* Homing: a rising edge of bit 4 starts it; it takes half a second and leaves the axis
         * at the home offset. */
        if (bit4Edge && !halt)
        {
            a->homing = (int)(0.5 / CYCLE);
            a->homed = 0;
        }
        if (!(cw & 0x10))
            a->homing = a->homed = 0;
        if (a->homing > 0 && --a->homing == 0)
        {
            a->position = (double)objectValue(s, 0x607C + o, 1);
            a->homed = 1;
        }
        sw |= a->homing > 0 ? 0 : 0x0400;
        sw |= a->homed ? 0x1000 : 0;
        sw |= (cw & 0x10) ? 0 : 0x8000;
    }
    a->lastControlword = cw;

    static const uint16_t powerBits[] = { 0x0250, 0x0231, 0x0233, 0x0237, 0x0217, 0x0218 };
    sw |= powerBits[a->power];
    setObject(s, 0x6041 + o, sw);
    setObject(s, 0x6064 + o, (long long)a->position);
    setObject(s, 0x6062 + o, (long long)(a->moving ? a->setPoint : a->position));
    setObject(s, 0x606C + o, (long long)a->velocity);
    setObject(s, 0x606B + o, (long long)a->velocity);
    setObject(s, 0x6077 + o, (long long)a->torque);
    setObject(s, 0x6074 + o, (long long)a->torque);
    /* Digital inputs: bit 2 is the home switch, on near position 0. */
    setObject(s, 0x60FD + o, fabs(a->position) < 1000 ? 0x4 : 0);
}

/* ---- auto tuning ---- */

/* One cycle of the drive's auto tuning: a rising edge of bit 0 of the control object starts a
 * run whose progress climbs to 100 in one second, then the results are filled and the error
 * stays 0; bit 15 restores the parameters from before the run and clears itself. The motion
 * command jogs the position. */
static void tuningCycle(Slave *s)
{
    Entry *control = s->gmd ? entry(s, 0x2021, 14) : entry(s, 0x2257, 0);
    Entry *progress = s->gmd ? entry(s, 0x2021, 15) : entry(s, 0x2258, 0);
    Entry *command = s->gmd ? entry(s, 0x2021, 27) : entry(s, 0x2261, 0);
    Entry *position = s->gmd ? entry(s, 0x2005, 2) : entry(s, 0x5501, 0x10);
    Entry *jog = s->gmd ? entry(s, 0x2047, 0x1A) : entry(s, 0x2604, 0);
    int firstResult = s->gmd ? 33 : 0x11;
    if (control == NULL)
        return;

    long long word = getValue(control);
    int start = word & 1;
    if (start && !s->tuningStart)
        setValue(progress, 1);
    s->tuningStart = start;
    long long done = getValue(progress);
    if (done > 0 && done < 100)
    {
        setValue(progress, done + 2 > 100 ? 100 : done + 2);
        if (done + 2 >= 100)
            for (int i = 0; i < 6; i++)
                setValue(entry(s, s->gmd ? 0x2021 : 0x5501, firstResult + i), 10 * (i + 1));
    }
    if (word & 0x8000)
    {
        setValue(control, word & ~0x8000LL);
        setValue(progress, 0);
        for (int i = 0; i < 6; i++)
            setValue(entry(s, s->gmd ? 0x2021 : 0x5501, firstResult + i), 0);
    }

    long long cmd = getValue(command);
    long long step = cmd == 0x2A2A ? 10 * getSigned(jog) : cmd == 0x4A4A ? -10 * getSigned(jog) : 0;
    setValue(position, getSigned(position) + step);
}

/* Takes the master's outputs for every axis of the slave into its objects, runs the drive one
 * cycle and returns the drive's inputs. Outputs are applied in Operational only. */
void ec_copy_pdos(int number, PdoInput *in, const PdoOutput *out)
{
    pthread_mutex_lock(&busLock);
    Slave *s = reachable(number);
    if (s != NULL)
    {
        for (int a = 0; a < s->axes; a++)
        {
            int o = 0x800 * a;
            if (s->state == STATE_OP)
            {
                setObject(s, 0x6040 + o, out[a].controlword);
                setObject(s, 0x607A + o, out[a].target_position);
                setObject(s, 0x60FF + o, out[a].target_velocity);
                setObject(s, 0x6071 + o, out[a].target_torque);
                setObject(s, 0x6060 + o, out[a].modes_of_oper);
                driveAxis(s, &s->axis[a], o);
            }
            in[a].statusword = (uint16_t)getValue(entry(s, 0x6041 + o, 0));
            in[a].actual_position = (int32_t)getSigned(entry(s, 0x6064 + o, 0));
            in[a].actual_velocity = (int32_t)getSigned(entry(s, 0x606C + o, 0));
            in[a].actual_torque = (int16_t)getSigned(entry(s, 0x6077 + o, 0));
            in[a].modes_of_oper_disp = (int8_t)getSigned(entry(s, 0x6061 + o, 0));
            in[a].digital_inputs = (uint32_t)getValue(entry(s, 0x60FD + o, 0));
        }
        tuningCycle(s);
    }
    pthread_mutex_unlock(&busLock);
}

/* ---- FoE ---- */

Ret foe_fw_update(int number, const char *path, const char *name, uint32_t password, uint16_t *packets)
{
    (void)name;
    Ret ret = { 0, 0 };
    pthread_mutex_lock(&busLock);
    Slave *s = reachable(number);
    int inBoot = s != NULL && s->state == STATE_BOOT;
    pthread_mutex_unlock(&busLock);
    if (s == NULL)
        return ret;
    ret.wkc = 1;
    if (!inBoot)
    {
        ret.abort_code = FOE_BOOTSTRAP_ONLY;
        return ret;
    }
    FILE *file = fopen(path, "rb");
    if (file == NULL)
    {
        ret.abort_code = FOE_NOT_ACCESSIBLE;
        return ret;
    }
    uint8_t header[4] = { 0 };
    size_t got = fread(header, 1, sizeof(header), file);
    uint32_t filePassword = header[0] | header[1] << 8 | header[2] << 16 | (uint32_t)header[3] << 24;
    if (got != sizeof(header) || filePassword != password)
    {
        fclose(file);
        ret.abort_code = FOE_WRONG_PASSWORD;
        return ret;
    }
    /* One packet per payload, the first one holding the header already read. */
    uint8_t buffer[FOE_PAYLOAD];
    size_t count = got + fread(buffer, 1, FOE_PAYLOAD - got, file);
    while (count > 0)
    {
        (*packets)++;
        usleep(1000);
        count = fread(buffer, 1, FOE_PAYLOAD, file);
    }
    fclose(file);
    return ret;
}

/* ---- set up by tests only ---- */

/* Replaces the bus with count slaves of the given product codes, all on the bus, socket closed. */
void standin_set_bus(int count, const uint32_t *productCodes)
{
    pthread_mutex_lock(&busLock);
    configureBus(count, productCodes);
    pthread_mutex_unlock(&busLock);
}

/* Takes slave number off the bus (online 0) or puts it back in Init (online 1). */
void standin_set_online(int number, int online)
{
    pthread_mutex_lock(&busLock);
    ensureBus();
    if (number >= 1 && number <= slaveCount)
    {
        slaves[number - 1].online = online;
        slaves[number - 1].state = STATE_INIT;
    }
    pthread_mutex_unlock(&busLock);
}

/* Puts an axis of a slave into the Fault state. */
void standin_raise_fault(int number, int axis)
{
    pthread_mutex_lock(&busLock);
    ensureBus();
    if (number >= 1 && number <= slaveCount && axis >= 0 && axis < slaves[number - 1].axes)
        slaves[number - 1].axis[axis].power = FAULT;
    pthread_mutex_unlock(&busLock);
}

/* Number of process data cycles received so far. */
long standin_process_data_cycles(void)
{
    pthread_mutex_lock(&busLock);
    long count = cycles;
    pthread_mutex_unlock(&busLock);
    return count;
}
