/*
 * Stand-in for the phone's phone.dll call log API (PhoneOpenCallLog, PhoneGetCallLogEntry,
 * PhoneCloseCallLog), written from the callers in frmMain.MessagesAndCallLogs.cs. The call log
 * is read from calllog.txt in the device folder ($PHONE_DIR, default /phone), one call a line:
 *     start|end|direction|number|name
 * start and end are local times "YYYY-MM-DD HH:MM:SS", direction is missed, incoming or outgoing.
 * A missing file is an empty call log.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define S_OK 0
#define E_FAIL ((int32_t)0x80004005)
#define E_INVALIDARG ((int32_t)0x80070057)
#define E_OUTOFMEMORY ((int32_t)0x8007000E)

typedef struct
{
    uint32_t dwLowDateTime;
    uint32_t dwHighDateTime;
} FILETIME;

/* Native layout with 8-byte pointers: pointers at 32, 40, 48, 56; 64 bytes in all. */
typedef struct
{
    uint32_t cbSize;
    FILETIME ftStartTime;
    FILETIME ftEndTime;
    int32_t iom;             /* 0 missed, 1 incoming, 2 outgoing */
    uint32_t flags;          /* fOutgoing:1, fConnected:1, fEnded:1, fRoam:1 */
    int32_t cidt;            /* 0 unavailable, 1 blocked, 2 available */
    uint16_t *pszNumber;
    uint16_t *pszName;
    uint16_t *pszNameType;
    uint16_t *pszNote;
} CALLLOGENTRY;

typedef struct
{
    CALLLOGENTRY *entries;
    int count;
    int next;
} CALLLOG;

/* UTF-8 to a new NUL-terminated UTF-16 string; NULL for an empty string. */
static uint16_t *to_utf16(const char *s)
{
    size_t len = strlen(s);
    uint16_t *out;
    size_t n = 0;
    if (len == 0)
        return NULL;
    out = malloc((len + 1) * sizeof(uint16_t));
    if (out == NULL)
        return NULL;
    while (*s)
    {
        unsigned char c = (unsigned char)*s;
        uint32_t cp;
        int extra;
        if (c < 0x80) { cp = c; extra = 0; }
        else if ((c & 0xE0) == 0xC0) { cp = c & 0x1F; extra = 1; }
        else if ((c & 0xF0) == 0xE0) { cp = c & 0x0F; extra = 2; }
        else if ((c & 0xF8) == 0xF0) { cp = c & 0x07; extra = 3; }
        else { cp = 0xFFFD; extra = 0; }
        s++;
        while (extra-- > 0 && (*s & 0xC0) == 0x80)
            cp = (cp << 6) | (*s++ & 0x3F);
        if (cp >= 0x10000)
        {
            cp -= 0x10000;
            out[n++] = (uint16_t)(0xD800 | (cp >> 10));
            out[n++] = (uint16_t)(0xDC00 | (cp & 0x3FF));
        }
        else
        {
            out[n++] = (uint16_t)cp;
        }
    }
    out[n] = 0;
    return out;
}

/* Local "YYYY-MM-DD HH:MM:SS" to a UTC FILETIME; 0 when it cannot be read. */
static int to_filetime(const char *s, FILETIME *ft)
{
    struct tm tm;
    time_t t;
    uint64_t v;
    memset(&tm, 0, sizeof(tm));
    if (sscanf(s, "%d-%d-%d %d:%d:%d", &tm.tm_year, &tm.tm_mon, &tm.tm_mday,
               &tm.tm_hour, &tm.tm_min, &tm.tm_sec) != 6)
        return 0;
    tm.tm_year -= 1900;
    tm.tm_mon -= 1;
    tm.tm_isdst = -1;
    t = mktime(&tm);
    v = ((uint64_t)((int64_t)t + 11644473600LL)) * 10000000ULL;
    ft->dwLowDateTime = (uint32_t)v;
    ft->dwHighDateTime = (uint32_t)(v >> 32);
    return 1;
}

/* Splits one line into the entry; 0 for a line that is not a call. */
static int parse_line(char *line, CALLLOGENTRY *e)
{
    char *field[5];
    int i;
    line[strcspn(line, "\r\n")] = 0;
    field[0] = line;
    for (i = 1; i < 5; i++)
    {
        char *bar = strchr(field[i - 1], '|');
        if (bar == NULL)
            return 0;
        *bar = 0;
        field[i] = bar + 1;
    }
    memset(e, 0, sizeof(*e));
    e->cbSize = sizeof(CALLLOGENTRY);
    if (!to_filetime(field[0], &e->ftStartTime) || !to_filetime(field[1], &e->ftEndTime))
        return 0;
    if (strcmp(field[2], "missed") == 0)
        e->iom = 0;
    else if (strcmp(field[2], "incoming") == 0)
        e->iom = 1;
    else if (strcmp(field[2], "outgoing") == 0)
        e->iom = 2;
    else
        return 0;
    e->flags = (e->iom == 2 ? 1 : 0) | (e->iom != 0 ? 2 : 0) | 4;
    e->pszNumber = to_utf16(field[3]);
    e->pszName = to_utf16(field[4]);
    e->cidt = e->pszNumber != NULL ? 2 : 0;
    return 1;
}

int32_t PhoneOpenCallLog(void **ph)
{
    const char *dir = getenv("PHONE_DIR");
    char path[4096];
    char line[2048];
    CALLLOG *log;
    FILE *f;
    if (ph == NULL)
        return E_INVALIDARG;
    log = calloc(1, sizeof(CALLLOG));
    if (log == NULL)
        return E_OUTOFMEMORY;
    snprintf(path, sizeof(path), "%s/calllog.txt", dir != NULL && *dir ? dir : "/phone");
    f = fopen(path, "r");
    if (f != NULL)
    {
        while (fgets(line, sizeof(line), f) != NULL)
        {
            CALLLOGENTRY e;
            if (!parse_line(line, &e))
                continue;
            CALLLOGENTRY *grown = realloc(log->entries, (log->count + 1) * sizeof(CALLLOGENTRY));
            if (grown == NULL)
                break;
            log->entries = grown;
            log->entries[log->count++] = e;
        }
        fclose(f);
    }
    *ph = log;
    return S_OK;
}

/* The strings handed out stay valid until PhoneCloseCallLog. */
int32_t PhoneGetCallLogEntry(void *h, CALLLOGENTRY *pEntry)
{
    CALLLOG *log = h;
    if (log == NULL || pEntry == NULL || pEntry->cbSize != sizeof(CALLLOGENTRY))
        return E_INVALIDARG;
    if (log->next >= log->count)
        return E_FAIL;
    *pEntry = log->entries[log->next++];
    return S_OK;
}

int32_t PhoneCloseCallLog(void *h)
{
    CALLLOG *log = h;
    int i;
    if (log == NULL)
        return E_INVALIDARG;
    for (i = 0; i < log->count; i++)
    {
        free(log->entries[i].pszNumber);
        free(log->entries[i].pszName);
    }
    free(log->entries);
    free(log);
    return S_OK;
}
