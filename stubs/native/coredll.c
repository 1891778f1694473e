/*
 * Stand-in for the two coredll.dll calls the program reaches on the phone, written from the
 * callers in Utilities.cs: SystemParametersInfoW (platform type and OEM name, as UTF-16 into the
 * caller's buffer) and GetDeviceUniqueID (a stable 20-byte id made from the device folder path,
 * $PHONE_DIR, default /phone, and the caller's application data).
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define SPI_GETPLATFORMTYPE 257
#define SPI_GETOEMINFO 258
#define S_OK 0
#define E_INVALIDARG ((int32_t)0x80070057)

static const char *PLATFORM_TYPE = "PocketPC";
static const char *OEM_INFO = "Stand-in Phone";

/* uiParam is the buffer size in characters; the answer is cut to fit, with its NUL. */
int32_t SystemParametersInfoW(uint32_t uiAction, uint32_t uiParam, uint16_t *pvParam, uint32_t fWinIni)
{
    const char *s;
    uint32_t i;
    (void)fWinIni;
    if (uiAction == SPI_GETPLATFORMTYPE)
        s = PLATFORM_TYPE;
    else if (uiAction == SPI_GETOEMINFO)
        s = OEM_INFO;
    else
        return 0;
    if (pvParam == NULL || uiParam == 0)
        return 0;
    for (i = 0; s[i] != 0 && i + 1 < uiParam; i++)
        pvParam[i] = (uint16_t)(unsigned char)s[i];
    pvParam[i] = 0;
    return 1;
}

/* FNV-1a over the bytes, from a given start value. */
static uint64_t fnv1a(uint64_t h, const unsigned char *p, size_t n)
{
    while (n-- > 0)
    {
        h ^= *p++;
        h *= 0x100000001B3ULL;
    }
    return h;
}

int32_t GetDeviceUniqueID(const unsigned char *pbApplicationData, uint32_t cbApplicationData,
                          uint32_t dwDeviceIDVersion, unsigned char *pbDeviceIDOutput,
                          uint32_t *pcbDeviceIDOutput)
{
    const char *dir = getenv("PHONE_DIR");
    uint64_t h;
    int i;
    (void)dwDeviceIDVersion;
    if (pbApplicationData == NULL || pbDeviceIDOutput == NULL || pcbDeviceIDOutput == NULL)
        return E_INVALIDARG;
    if (dir == NULL || *dir == 0)
        dir = "/phone";
    h = fnv1a(0xCBF29CE484222325ULL, (const unsigned char *)dir, strlen(dir));
    h = fnv1a(h, pbApplicationData, cbApplicationData);
    /* 20 bytes, as the phone gives: each round of 4 bytes hashes the previous round again. */
    for (i = 0; i < 20; i++)
    {
        if (i % 4 == 0 && i > 0)
            h = fnv1a(h, (const unsigned char *)&h, sizeof(h));
        pbDeviceIDOutput[i] = (unsigned char)(h >> (8 * (i % 4)));
    }
    *pcbDeviceIDOutput = 20;
    return S_OK;
}
