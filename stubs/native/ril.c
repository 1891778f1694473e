/*
 * Stand-in for the phone's radio interface layer (ril.dll), only what CellTowerLocationProvider
 * calls: RIL_Initialize, RIL_GetCellTowerInfo and RIL_Deinitialize. The cell tower is read from
 * celltower.txt in the device folder ($PHONE_DIR, default /phone), e.g.
 *     MCC=502 MNC=12 LAC=1234 CellID=5678
 * The result callback is called synchronously, before RIL_GetCellTowerInfo returns, with
 * RIL_RESULT_OK and the tower info, or RIL_RESULT_ERROR and no data when the file is missing.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define S_OK 0
#define E_INVALIDARG ((int32_t)0x80070057)
#define E_OUTOFMEMORY ((int32_t)0x8007000E)
#define RIL_RESULT_OK 1
#define RIL_RESULT_ERROR 3

/* The first fields of the phone's tower info record; dwParams flags which numbers are set. */
typedef struct
{
    uint32_t cbSize;
    uint32_t dwParams;
    uint32_t dwMobileCountryCode;
    uint32_t dwMobileNetworkCode;
    uint32_t dwLocationAreaCode;
    uint32_t dwCellID;
} RILCELLTOWERINFO;

typedef void (*RILRESULTCALLBACK)(uint32_t dwCode, int32_t hrCmdID, const void *lpData, uint32_t cbData, uint32_t dwParam);
typedef void (*RILNOTIFYCALLBACK)(uint32_t dwCode, const void *lpData, uint32_t cbData, uint32_t dwParam);

typedef struct
{
    RILRESULTCALLBACK pfnResult;
    uint32_t dwParam;
    int32_t nextCmdID;
} RIL;

int32_t RIL_Initialize(uint32_t dwIndex, RILRESULTCALLBACK pfnResult, RILNOTIFYCALLBACK pfnNotify,
                       uint32_t dwNotificationClasses, uint32_t dwParam, void **lphRil)
{
    RIL *ril;
    (void)dwIndex;
    (void)pfnNotify;
    (void)dwNotificationClasses;
    if (lphRil == NULL)
        return E_INVALIDARG;
    ril = calloc(1, sizeof(RIL));
    if (ril == NULL)
        return E_OUTOFMEMORY;
    ril->pfnResult = pfnResult;
    ril->dwParam = dwParam;
    ril->nextCmdID = 1;
    *lphRil = ril;
    return S_OK;
}

/* Returns the command id (positive), as the phone does; the answer comes through the callback. */
int32_t RIL_GetCellTowerInfo(void *hRil)
{
    RIL *ril = hRil;
    const char *dir = getenv("PHONE_DIR");
    char path[4096];
    char word[256];
    RILCELLTOWERINFO info;
    int32_t cmd;
    FILE *f;
    if (ril == NULL)
        return E_INVALIDARG;
    cmd = ril->nextCmdID++;
    snprintf(path, sizeof(path), "%s/celltower.txt", dir != NULL && *dir ? dir : "/phone");
    f = fopen(path, "r");
    if (f == NULL)
    {
        if (ril->pfnResult != NULL)
            ril->pfnResult(RIL_RESULT_ERROR, cmd, NULL, 0, ril->dwParam);
        return cmd;
    }
    memset(&info, 0, sizeof(info));
    info.cbSize = sizeof(info);
    while (fscanf(f, "%255s", word) == 1)
    {
        unsigned int v;
        if (sscanf(word, "MCC=%u", &v) == 1) { info.dwMobileCountryCode = v; info.dwParams |= 1; }
        else if (sscanf(word, "MNC=%u", &v) == 1) { info.dwMobileNetworkCode = v; info.dwParams |= 2; }
        else if (sscanf(word, "LAC=%u", &v) == 1) { info.dwLocationAreaCode = v; info.dwParams |= 4; }
        else if (sscanf(word, "CellID=%u", &v) == 1) { info.dwCellID = v; info.dwParams |= 8; }
    }
    fclose(f);
    if (ril->pfnResult != NULL)
        ril->pfnResult(RIL_RESULT_OK, cmd, &info, sizeof(info), ril->dwParam);
    return cmd;
}

int32_t RIL_Deinitialize(void *hRil)
{
    if (hRil == NULL)
        return E_INVALIDARG;
    free(hRil);
    return S_OK;
}
