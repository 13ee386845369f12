/*
 * Stand-in for the phone's native libraries (coredll.dll, cellcore.dll and \XMediaWMAssist.dll),
 * mapped to this one library by <dllmap> lines in the program's App.config.
 * It is a plain device: power, input panel and idle calls succeed and do nothing; WiFi counts
 * as connected unless XMDEVICE_WIFI=0; the phone's stores (contacts, sim, sms, calendar, task,
 * apps, ringtone, wallpaper) are text files, one record a line, in the folder XMDEVICE_DIR
 * (default "device" in the working folder).
 * Texts cross the boundary as the wrappers in CXMInvokeDll build them: UTF-16 input, UTF-16
 * output either malloc'd (freed with FreeHGlobal) or a Mono BSTR (4-byte byte count before it).
 */
#include <dirent.h>
#include <iconv.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

/* ---- coredll.dll / cellcore.dll ---- */

int SystemParametersInfo(int uAction, int uParam, char *pvParam, int fWinIni)
{
    if (uAction == 258 && pvParam != NULL && uParam > 0) { /* SPI_GETOEMINFO */
        snprintf(pvParam, uParam, "%s", "Stand-in Device");
        return 1;
    }
    return 0;
}
void SystemIdleTimerReset(void) {}
void SipShowIM(unsigned int flag) {}
int PowerPolicyNotify(int message, int onOrOff) { return 1; }
void *SetPowerRequirement(void *device, int state, int flags, void *system, int stateFlags) { return (void *)1; }
unsigned int ReleasePowerRequirement(void *handle) { return 0; }
int SetDevicePower(void *device, int flags, int state) { return 0; }
int GetDevicePower(void *device, int flags, int *state) { *state = 0; return 0; }
int DevicePowerNotify(void *device, int state, int flags) { return 0; }
int lineGetGeneralInfo(void *line, unsigned char *info) { return 0; }

/* ---- \XMediaWMAssist.dll ---- */

int XMCheckWiFiStatus(void)
{
    const char *wifi = getenv("XMDEVICE_WIFI");
    return !(wifi != NULL && strcmp(wifi, "0") == 0);
}

int DevStopMsgIntercept(int cbIn, void *pIn, int *pcbOut, void **ppOut, void *pStream)
{
    *pcbOut = 0;
    return 0;
}

static char *convert(const char *to, const char *from, const char *in, size_t len, size_t *outLen)
{
    iconv_t cd = iconv_open(to, from);
    size_t cap = len * 2 + 8, left = cap;
    char *out = calloc(cap, 1), *pin = (char *)in, *pout = out;
    iconv(cd, &pin, &len, &pout, &left);
    iconv_close(cd);
    *outLen = cap - left;
    return out;
}

/* the input as UTF-8, one line: line breaks become spaces */
static char *input_text(const void *pIn, int cbIn, int ascii)
{
    size_t n;
    char *s = ascii ? strndup(pIn ? pIn : "", cbIn) : convert("UTF-8", "UTF-16LE", pIn ? pIn : "", pIn ? cbIn : 0, &n);
    for (char *p = s; *p; p++)
        if (*p == '\n' || *p == '\r') *p = ' ';
    return s;
}

/* UTF-16 output: malloc'd, or a BSTR when bstr is set */
static void *output_text(const char *s, int bstr)
{
    size_t n;
    char *w = convert("UTF-16LE", "UTF-8", s, strlen(s), &n);
    char *p = malloc(n + 6);
    memcpy(p + (bstr ? 4 : 0), w, n);
    memset(p + n + (bstr ? 4 : 0), 0, 2);
    free(w);
    if (!bstr) return p;
    *(int *)p = (int)n;
    return p + 4;
}

static void store_path(const char *store, char *path, size_t size)
{
    const char *dir = getenv("XMDEVICE_DIR");
    if (dir == NULL || *dir == 0) dir = "device";
    mkdir(dir, 0755);
    snprintf(path, size, "%s/%s.txt", dir, store);
}

enum { EXPORT, ADD, GET, REMOVE, CLEAR };

/* Runs op on a store; key filters the records (NULL: all). Returns the number of records
   handled and, for EXPORT and GET, their text joined by line breaks in *text. */
static int store_op(const char *store, int op, const char *key, char **text)
{
    char path[1024], line[8192];
    size_t keep = 0, textLen = 0;
    int count = 0;
    char *kept = calloc(1, 1);
    store_path(store, path, sizeof path);
    if (text) *text = calloc(1, 1);
    FILE *f = fopen(path, "r");
    while (f && fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        if (!*line) continue;
        int match = op == CLEAR || key == NULL || strstr(line, key) != NULL;
        if (match && (op == EXPORT || (op == GET && count == 0))) {
            *text = realloc(*text, textLen + strlen(line) + 2);
            textLen += sprintf(*text + textLen, "%s%s", textLen ? "\n" : "", line);
            count++;
        } else if (match && (op == REMOVE || op == CLEAR)) {
            count++;
            continue;
        }
        kept = realloc(kept, keep + strlen(line) + 2);
        keep += sprintf(kept + keep, "%s\n", line);
    }
    if (f) fclose(f);
    if (op == ADD) {
        kept = realloc(kept, keep + strlen(key) + 2);
        keep += sprintf(kept + keep, "%s\n", key);
        count = 1;
    }
    if (op == ADD || op == REMOVE || op == CLEAR) {
        f = fopen(path, "w");
        if (f) { fputs(kept, f); fclose(f); }
    }
    free(kept);
    return count;
}

/* out: 0 none, 1 malloc'd text, 2 BSTR */
static int run(const char *store, int op, int out, int cbIn, void *pIn, int *pcbOut, void **ppOut, int filter)
{
    char *key = (op == ADD || op == GET || op == REMOVE || filter) ? input_text(pIn, cbIn, 0) : NULL;
    char *text = NULL;
    *pcbOut = store_op(store, op, key, out ? &text : NULL);
    if (out) *ppOut = output_text(op == ADD ? key : text, out == 2);
    free(text);
    free(key);
    return 0;
}

#define XMDEV(name, store, op, out, filter) \
    int name(int cbIn, void *pIn, int *pcbOut, void **ppOut, void *pStream) \
    { return run(store, op, out, cbIn, pIn, pcbOut, ppOut, filter); }

XMDEV(XMDevContactNoImgExport, "contacts", EXPORT, 1, 0)
XMDEV(XMDevDelContactsFromOutlook, "contacts", REMOVE, 0, 0)
XMDEV(XMDevSendSMSFromMobile, "sms", ADD, 0, 0)
XMDEV(XMDevDelAllContactFromOutlook, "contacts", CLEAR, 0, 0)
XMDEV(XMGetSingleContactByOid, "contacts", GET, 2, 0)
XMDEV(XMDevInsertContactIntoOutlook, "contacts", ADD, 2, 0)
XMDEV(XMDevContactsInsert2SIM, "sim", ADD, 2, 0)
XMDEV(XMDevUpdateContactsFromOutlook, "contacts", ADD, 0, 0)
XMDEV(XMDevUpdateContactsFromSIM, "sim", ADD, 0, 0)
XMDEV(XMDevContactInfoExport, "contacts", EXPORT, 1, 0)
XMDEV(XMDevPhoneBookFromSIMInfoExport, "sim", EXPORT, 1, 0)
XMDEV(XMDevBackupSMS, "sms", EXPORT, 1, 0)
XMDEV(XMDevDelContactsFromSIM, "sim", REMOVE, 0, 0)
XMDEV(XMDevExportCalendar, "calendar", EXPORT, 1, 0)
XMDEV(XMDevExportTask, "task", EXPORT, 1, 0)
XMDEV(XMDevDeleteSMS, "sms", REMOVE, 0, 0)
XMDEV(XMDevImportSMS, "sms", ADD, 0, 0)
XMDEV(XMDevImportTask, "task", ADD, 0, 0)
XMDEV(XMDevImportCalendar, "calendar", ADD, 0, 0)
XMDEV(XMDevContactsImport2SIM, "sim", ADD, 0, 0)
XMDEV(XMDevExportSMS, "sms", EXPORT, 1, 1)
XMDEV(XMDevDelAllContactsFromSIM, "sim", CLEAR, 0, 0)
XMDEV(XMDevListApplications, "apps", EXPORT, 1, 0)
XMDEV(XMDevGetAllRingtone, "ringtone", EXPORT, 2, 0)
XMDEV(XMDevSetRingtones, "ringtone", ADD, 0, 0)

/* one flag byte (1: empty the contacts first), then the UTF-16 text */
int XMDevContactInfoImport(int cbIn, void *pIn, int *pcbOut, void **ppOut, void *pStream)
{
    if (cbIn > 0 && *(unsigned char *)pIn == 1) store_op("contacts", CLEAR, NULL, NULL);
    return run("contacts", ADD, 0, cbIn - 1, (char *)pIn + 1, pcbOut, ppOut, 0);
}

/* the program's name arrives in ASCII */
int XMDevUninstallApplication(int cbIn, void *pIn, int *pcbOut, void **ppOut, void *pStream)
{
    char *key = input_text(pIn, cbIn, 1);
    *pcbOut = store_op("apps", REMOVE, key, NULL);
    free(key);
    return 0;
}

int XMDevDeviceInfoEx(int cbIn, void *pIn, int *pcbOut, void **ppOut, void *pStream)
{
    char oem[256], info[300];
    SystemParametersInfo(258, sizeof oem, oem, 0);
    snprintf(info, sizeof info, "%s|Windows Mobile", oem);
    *ppOut = output_text(info, 1);
    *pcbOut = 1;
    return 0;
}

/* records the stwater file that XMSetWallPaper copied into \Windows */
int XMDevSetWallPaper(int cbIn, void *pIn, int *pcbOut, void **ppOut, void *pStream)
{
    char path[1024];
    struct dirent *e;
    DIR *d = opendir("/Windows");
    *pcbOut = 0;
    while (d && (e = readdir(d)) != NULL) {
        if (strncmp(e->d_name, "stwater", 7) == 0) {
            snprintf(path, sizeof path, "/Windows/%s", e->d_name);
            *pcbOut = store_op("wallpaper", ADD, path, NULL);
        }
    }
    if (d) closedir(d);
    return 0;
}
