/*
 * Stand-in for the Windows spooler (winspool.drv) over libcups, built as libwinspool.Drv.so
 * beside the exe. Only the calls the project makes: SetDefaultPrinter, OpenPrinterA,
 * GetPrinterW (levels 2 and 9), SetPrinterW (level 9) and ClosePrinter.
 * Strings are UTF-8, as Mono marshals LPTStr here.
 */
#include <cups/cups.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef struct {
    char *pServerName, *pPrinterName, *pShareName, *pPortName, *pDriverName, *pComment, *pLocation;
    void *pDevMode;
    char *pSepFile, *pPrintProcessor, *pDatatype, *pParameters;
    void *pSecurityDescriptor;
    uint32_t Attributes, Priority, DefaultPriority, StartTime, UntilTime, Status, cJobs, AveragePPM;
} PRINTER_INFO_2;

/* Makes the named destination the default, as lpoptions -d does. */
int SetDefaultPrinter(const char *name)
{
    cups_dest_t *dests;
    int count = cupsGetDests(&dests);
    int found = 0;
    for (int i = 0; i < count; i++)
    {
        dests[i].is_default = name != NULL && dests[i].instance == NULL && strcasecmp(dests[i].name, name) == 0;
        found |= dests[i].is_default;
    }
    if (found)
        found = cupsSetDests2(CUPS_HTTP_DEFAULT, count, dests) == 0;
    cupsFreeDests(count, dests);
    return found;
}

/* The handle is a copy of the name of a known destination. */
int OpenPrinterA(const char *name, void **handle, void *defaults)
{
    cups_dest_t *dest = name ? cupsGetNamedDest(CUPS_HTTP_DEFAULT, name, NULL) : NULL;
    *handle = dest ? strdup(dest->name) : NULL;
    cupsFreeDests(dest ? 1 : 0, dest);
    return *handle != NULL;
}

int ClosePrinter(void *handle)
{
    free(handle);
    return handle != NULL;
}

static char *put(char **end, const char *text)
{
    char *start = *end;
    strcpy(start, text ? text : "");
    *end += strlen(start) + 1;
    return start;
}

int GetPrinterW(void *handle, int level, unsigned char *buffer, int size, int *needed)
{
    if (level == 9)
    {
        *needed = sizeof(void *);
        if (buffer == NULL || size < *needed)
            return 0;
        *(void **)buffer = NULL;
        return 1;
    }
    if (level != 2 || handle == NULL)
        return 0;

    cups_dest_t *dest = cupsGetNamedDest(CUPS_HTTP_DEFAULT, handle, NULL);
    if (dest == NULL)
        return 0;
    const char *port = cupsGetOption("device-uri", dest->num_options, dest->options);
    const char *driver = cupsGetOption("printer-make-and-model", dest->num_options, dest->options);
    *needed = sizeof(PRINTER_INFO_2) + strlen(dest->name) + 1 + (port ? strlen(port) : 0) + 1 + (driver ? strlen(driver) : 0) + 1;
    int ok = buffer != NULL && size >= *needed;
    if (ok)
    {
        PRINTER_INFO_2 *info = (PRINTER_INFO_2 *)buffer;
        char *end = (char *)(info + 1);
        memset(info, 0, sizeof(*info));
        info->pPrinterName = put(&end, dest->name);
        info->pPortName = put(&end, port);
        info->pDriverName = put(&end, driver);
    }
    cupsFreeDests(1, dest);
    return ok;
}

/* Per-user DEVMODE changes (level 9) are accepted; CUPS keeps no DEVMODE. */
int SetPrinterW(void *handle, int level, void *buffer, int command)
{
    return handle != NULL && level == 9;
}
