/*
 * Stand-in for the Windows print spooler (winspool.drv), with the calls RawPrinterHelper makes.
 * A printer is a folder under the spool folder that the SPOOLER_DIR environment variable names;
 * each document sent to it lands there as a new file, 1.prn, 2.prn, ... A printer without a
 * folder cannot be opened.
 */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef struct { char *pDocName; char *pOutputFile; char *pDatatype; } DOC_INFO_1A;
typedef struct { char *folder; FILE *doc; } PRINTER;

int OpenPrinterA(const char *name, PRINTER **handle, void *defaults)
{
    const char *spool = getenv("SPOOLER_DIR");
    struct stat st;
    char *folder;

    *handle = NULL;
    if (spool == NULL || name == NULL || *name == '\0' || strchr(name, '/') != NULL)
        return 0;
    folder = malloc(strlen(spool) + strlen(name) + 2);
    sprintf(folder, "%s/%s", spool, name);
    if (stat(folder, &st) != 0 || !S_ISDIR(st.st_mode)) {
        free(folder);
        return 0;
    }
    *handle = calloc(1, sizeof(PRINTER));
    (*handle)->folder = folder;
    return 1;
}

int StartDocPrinterA(PRINTER *printer, int level, DOC_INFO_1A *info)
{
    char path[4096];
    int n;

    if (printer == NULL || printer->doc != NULL)
        return 0;
    for (n = 1; printer->doc == NULL; n++) {
        snprintf(path, sizeof path, "%s/%d.prn", printer->folder, n);
        printer->doc = fopen(path, "wbx");
        if (printer->doc == NULL && errno != EEXIST)
            return 0;
    }
    return 1;
}

int StartPagePrinter(PRINTER *printer)
{
    return printer != NULL && printer->doc != NULL;
}

int WritePrinter(PRINTER *printer, const void *bytes, int count, int *written)
{
    *written = 0;
    if (printer == NULL || printer->doc == NULL)
        return 0;
    *written = (int)fwrite(bytes, 1, (size_t)count, printer->doc);
    return *written == count;
}

int EndPagePrinter(PRINTER *printer)
{
    return printer != NULL && printer->doc != NULL;
}

int EndDocPrinter(PRINTER *printer)
{
    int ok;

    if (printer == NULL || printer->doc == NULL)
        return 0;
    ok = fclose(printer->doc) == 0;
    printer->doc = NULL;
    return ok;
}

int ClosePrinter(PRINTER *printer)
{
    if (printer == NULL)
        return 0;
    if (printer->doc != NULL)
        fclose(printer->doc);
    free(printer->folder);
    free(printer);
    return 1;
}
