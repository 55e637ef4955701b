/*
 * Stand-in for the printer's native driver DLL "EK7000", for machines without the device.
 * It holds only the functions that EK_70XX_dll.cs imports, and keeps the attached printers
 * as plain state in memory. The build compiles it to libEK7000.so where the OS is not Windows.
 *
 * EK7000_PRINTERS, read at chcusb_open, lists the attached printers as "id:serial:ppac"
 * entries separated by commas, such as "1:EK700001:1,2:EK700002:0" (the default when unset);
 * set but empty, no printer is attached.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <stdio.h>

#define MAX_PRINTERS 127
#define MAX_THREADS 8
#define RESULT_NO_PRINTER 2000
#define RESULT_INVALID_INFO 8001
#define RESULT_NO_PPA 8500
#define RESULT_PPA_INVALID_DATA 8501

typedef struct
{
    uint8_t id;
    char serial[8];
    int ppac;
    uint8_t backPrinterStatus;
    int32_t strobeOffset;
    int32_t strobeTime;
    uint16_t laminatePattern;
} Printer;

static Printer g_printers[MAX_PRINTERS];
static int g_count;
static Printer *g_selected;
static uint16_t g_threads;

static int fail(uint16_t *rResult, uint16_t code)
{
    *rResult = code;
    return 0;
}

/* The selected printer's PPaC is there to answer; else the result says why not. */
static int selectedPpa(uint16_t *rResult)
{
    if (!g_selected)
        return fail(rResult, RESULT_NO_PRINTER);
    if (!g_selected->ppac)
        return fail(rResult, RESULT_NO_PPA);
    return 1;
}

int chcusb_open(uint16_t *rResult)
{
    const char *env = getenv("EK7000_PRINTERS");
    char list[4096];
    snprintf(list, sizeof list, "%s", env ? env : "1:EK700001:1,2:EK700002:0");

    g_count = 0;
    for (char *entry = strtok(list, ","); entry && g_count < MAX_PRINTERS; entry = strtok(NULL, ","))
    {
        unsigned id;
        char serial[9] = {0};
        int ppac;
        if (sscanf(entry, " %u:%8[^:]:%d", &id, serial, &ppac) != 3 || id < 1 || id > MAX_PRINTERS)
            continue;
        Printer *p = &g_printers[g_count++];
        memset(p, 0, sizeof *p);
        p->id = (uint8_t)id;
        memcpy(p->serial, serial, sizeof p->serial);
        p->ppac = ppac != 0;
        p->strobeTime = 100;
    }

    g_selected = g_count > 0 ? &g_printers[0] : NULL;
    if (!g_selected)
        return fail(rResult, RESULT_NO_PRINTER);
    *rResult = 0;
    return 1;
}

void chcusb_close(void)
{
    g_count = 0;
    g_selected = NULL;
}

uint16_t chcusb_listupPrinter(uint8_t *list)
{
    memset(list, 0, 128);
    for (int i = 0; i < g_count; i++)
        list[i] = g_printers[i].id;
    return 1;
}

uint16_t chcusb_listupPrinterSN(uint8_t *list)
{
    memset(list, 0, 128 * 8);
    for (int i = 0; i < g_count; i++)
        memcpy(list + i * 8, g_printers[i].serial, 8);
    return 1;
}

uint8_t chcusb_selectPrinter(uint8_t printerID, uint16_t *rResult)
{
    for (int i = 0; i < g_count; i++)
    {
        if (g_printers[i].id == printerID)
        {
            g_selected = &g_printers[i];
            *rResult = 0;
            return 1;
        }
    }
    return (uint8_t)fail(rResult, RESULT_NO_PRINTER);
}

uint16_t *chcusb_selectPrinterSN(const uint8_t *printerSN, uint16_t *rResult)
{
    for (int i = 0; i < g_count; i++)
    {
        if (memcmp(g_printers[i].serial, printerSN, 8) == 0)
        {
            g_selected = &g_printers[i];
            *rResult = 0;
            return rResult;
        }
    }
    fail(rResult, RESULT_NO_PRINTER);
    return NULL;
}

int chcusb_MakeThread(uint16_t count)
{
    if (count > MAX_THREADS)
        return 0;
    g_threads = count;
    return 1;
}

int chcusb_AttachThreadCount(uint16_t *rCount, uint16_t *rMaxCount)
{
    *rCount = g_threads;
    *rMaxCount = MAX_THREADS;
    return 1;
}

int chcusb_ReleaseThread(uint16_t *rResult)
{
    g_threads = 0;
    *rResult = 0;
    return 1;
}

int chcusb_getPrinterInfo(uint16_t tagNumber, uint8_t *rBuffer, uint32_t *rLen)
{
    if (!g_selected || !g_selected->ppac)
        return 0;

    uint32_t need = tagNumber == 101 ? 6 : tagNumber == 10 ? 1 : (tagNumber == 11 || tagNumber == 12) ? 4 : 0;
    if (need == 0 || *rLen < need)
        return 0;

    memset(rBuffer, 0, need);
    if (tagNumber == 101)
        rBuffer[0] = (uint8_t)g_selected->ppac;
    else if (tagNumber == 10)
        rBuffer[0] = g_selected->backPrinterStatus;
    else
        memcpy(rBuffer, tagNumber == 11 ? &g_selected->strobeOffset : &g_selected->strobeTime, 4);
    *rLen = need;
    return 1;
}

int chcusb_setPrinterInfo(uint16_t tagNumber, const uint8_t *rBuffer, uint32_t *rLen, uint16_t *rResult)
{
    if (!selectedPpa(rResult))
        return 0;
    if (tagNumber != 11 || *rLen != 4)
        return fail(rResult, RESULT_INVALID_INFO);
    memcpy(&g_selected->strobeOffset, rBuffer, 4);
    *rResult = 0;
    return 1;
}

int chcusb_status(uint16_t *rResult)
{
    *rResult = g_selected ? 0 : RESULT_NO_PRINTER;
    return g_selected != NULL;
}

int chcusb_throughpassPPA(uint8_t opcode, uint16_t sendSize, uint16_t recvSize,
                          const uint8_t *sendData, uint8_t *recvData, uint16_t *rResult)
{
    (void)opcode;
    if (!selectedPpa(rResult))
        return 0;
    if (recvData)
        memcpy(recvData, sendData, sendSize < recvSize ? sendSize : recvSize);
    *rResult = 0;
    return 1;
}

int chcusb_setLaminatePattern(uint16_t tagNumber, const uint8_t *data, uint16_t *rResult)
{
    (void)data;
    if (!selectedPpa(rResult))
        return 0;
    if (tagNumber != 1 && tagNumber != 3)
        return fail(rResult, RESULT_PPA_INVALID_DATA);
    g_selected->laminatePattern = tagNumber;
    *rResult = 0;
    return 1;
}
