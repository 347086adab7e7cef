/*
 * Stand-in for Evmenex.Cpf.dll, the firmware package library that the program calls through
 * Interop/CpfLoader.cs (cdecl, UTF-16 strings). It reads packages of its own simple format:
 *
 *   "CPF1"                         4 bytes
 *   uint32 count                   number of entries
 *   count entries of
 *     uint16 nameLength            in UTF-16 code units
 *     uint16 name[nameLength]      UTF-16LE, may carry an extension
 *     double version
 *     uint32 size
 *     uint8  data[size]            the firmware image
 *
 * All numbers are little-endian. Built by gcc in the test build (tests/EvmenexEtherCAT.Tests) as
 * Evmenex.Cpf.dll.so.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { CPF_SUCCESS = 0, CPF_FAILED = 1, CPF_ERROR = 2 };

#define MAX_PACKAGES 16

typedef struct
{
    uint16_t *name;
    uint16_t nameLength;
    double version;
    uint32_t size;
    uint8_t *data;
} Firmware;

typedef struct
{
    int used;
    uint32_t count;
    Firmware *firmwares;
} Package;

static pthread_mutex_t packagesLock = PTHREAD_MUTEX_INITIALIZER;
static Package packages[MAX_PACKAGES];

/* UTF-16 path to a UTF-8 file name. */
static void toUtf8(const uint16_t *text, char *out, size_t size)
{
    size_t n = 0;
    for (; *text != 0 && n + 4 < size; text++)
    {
        uint32_t c = *text;
        if (c >= 0xD800 && c < 0xDC00 && text[1] >= 0xDC00 && text[1] < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (text[1] - 0xDC00);
            text++;
        }
        if (c < 0x80)
            out[n++] = (char)c;
        else if (c < 0x800)
        {
            out[n++] = (char)(0xC0 | c >> 6);
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            out[n++] = (char)(0xE0 | c >> 12);
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            out[n++] = (char)(0xF0 | c >> 18);
            out[n++] = (char)(0x80 | ((c >> 12) & 0x3F));
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[n] = '\0';
}

static int readAll(FILE *file, void *buffer, size_t size)
{
    return fread(buffer, 1, size, file) == size;
}

static void freePackage(Package *p)
{
    for (uint32_t i = 0; p->firmwares != NULL && i < p->count; i++)
    {
        free(p->firmwares[i].name);
        free(p->firmwares[i].data);
    }
    free(p->firmwares);
    memset(p, 0, sizeof(*p));
}

/* Entry index of an open package, or NULL. */
static Firmware *firmwareAt(int cpfId, int index)
{
    if (cpfId < 0 || cpfId >= MAX_PACKAGES || !packages[cpfId].used)
        return NULL;
    if (index < 0 || (uint32_t)index >= packages[cpfId].count)
        return NULL;
    return &packages[cpfId].firmwares[index];
}

int load_cpf(const uint16_t *path, int *cpfId)
{
    char name[1024];
    toUtf8(path, name, sizeof(name));
    FILE *file = fopen(name, "rb");
    if (file == NULL)
        return CPF_FAILED;

    Package p = { 1, 0, NULL };
    char magic[4];
    int ok = readAll(file, magic, 4) && memcmp(magic, "CPF1", 4) == 0 && readAll(file, &p.count, 4);
    if (ok)
        p.firmwares = calloc(p.count, sizeof(Firmware));
    for (uint32_t i = 0; ok && i < p.count; i++)
    {
        Firmware *f = &p.firmwares[i];
        ok = readAll(file, &f->nameLength, 2);
        f->name = calloc(f->nameLength + 1u, 2);
        ok = ok && readAll(file, f->name, f->nameLength * 2u) && readAll(file, &f->version, 8) && readAll(file, &f->size, 4);
        f->data = ok ? malloc(f->size ? f->size : 1) : NULL;
        ok = ok && readAll(file, f->data, f->size);
    }
    fclose(file);
    if (!ok)
    {
        freePackage(&p);
        return CPF_ERROR;
    }

    pthread_mutex_lock(&packagesLock);
    int slot = 0;
    while (slot < MAX_PACKAGES && packages[slot].used)
        slot++;
    if (slot < MAX_PACKAGES)
        packages[slot] = p;
    pthread_mutex_unlock(&packagesLock);
    if (slot == MAX_PACKAGES)
    {
        freePackage(&p);
        return CPF_ERROR;
    }
    *cpfId = slot;
    return CPF_SUCCESS;
}

int close_cpf(int cpfId)
{
    pthread_mutex_lock(&packagesLock);
    int found = cpfId >= 0 && cpfId < MAX_PACKAGES && packages[cpfId].used;
    if (found)
        freePackage(&packages[cpfId]);
    pthread_mutex_unlock(&packagesLock);
    return found ? CPF_SUCCESS : CPF_FAILED;
}

int get_firmware_count(int cpfId)
{
    pthread_mutex_lock(&packagesLock);
    int count = cpfId >= 0 && cpfId < MAX_PACKAGES && packages[cpfId].used ? (int)packages[cpfId].count : 0;
    pthread_mutex_unlock(&packagesLock);
    return count;
}

int get_firmware_name(int cpfId, int index, int nameSize, uint16_t *name)
{
    pthread_mutex_lock(&packagesLock);
    Firmware *f = firmwareAt(cpfId, index);
    if (f != NULL && nameSize > 0)
    {
        int n = f->nameLength < nameSize - 1 ? f->nameLength : nameSize - 1;
        memcpy(name, f->name, n * 2u);
        name[n] = 0;
    }
    pthread_mutex_unlock(&packagesLock);
    return f != NULL ? CPF_SUCCESS : CPF_FAILED;
}

int get_firmware_version(int cpfId, int index, double *version)
{
    pthread_mutex_lock(&packagesLock);
    Firmware *f = firmwareAt(cpfId, index);
    if (f != NULL)
        *version = f->version;
    pthread_mutex_unlock(&packagesLock);
    return f != NULL ? CPF_SUCCESS : CPF_FAILED;
}

int save_firmware(int cpfId, int index, const uint16_t *path)
{
    char name[1024];
    toUtf8(path, name, sizeof(name));
    pthread_mutex_lock(&packagesLock);
    Firmware *f = firmwareAt(cpfId, index);
    int status = CPF_FAILED;
    FILE *file = f != NULL ? fopen(name, "wb") : NULL;
    if (file != NULL)
    {
        status = fwrite(f->data, 1, f->size, file) == f->size ? CPF_SUCCESS : CPF_ERROR;
        fclose(file);
    }
    pthread_mutex_unlock(&packagesLock);
    return status;
}
