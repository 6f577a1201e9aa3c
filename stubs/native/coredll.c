/*
 * Stands in for the Windows CE device's native libraries coredll, cellcore
 * and aygshell: only the functions Dallevia imports from them, answering as a
 * device without a phone line. Built by Native.targets into libcoredll.so,
 * libCoredll.so, libcellcore.so and libaygshell.so.
 */
#include <errno.h>
#include <stdint.h>
#include <string.h>
#include <time.h>

#define ERROR_NOT_SUPPORTED 50
#define ERROR_INSUFFICIENT_BUFFER 122
#define SPI_GETOEMINFO 0x0102
#define IOCTL_HAL_GET_DEVICEID 0x01010054
#define LINEERR_BADDEVICEID ((int32_t)0x80000002)
#define LINEERR_INVALLINEHANDLE ((int32_t)0x8000002B)

static const char OEM_INFO[] = "Dallevia Emulator";
static const uint8_t PRESET_ID[8] = { 'D', 'A', 'L', 'L', 'E', 'V', 'I', 'A' };
static const uint8_t PLATFORM_ID[16] =
{
    0x44, 0x45, 0x56, 0x00, 0x00, 0x00, 0x00, 0x00,
    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x01
};

/* Performance counter */

int QueryPerformanceFrequency(int64_t *lpFrequency)
{
    *lpFrequency = 1000000000;
    return 1;
}

int QueryPerformanceCounter(int64_t *lpPerformanceCount)
{
    struct timespec ts;

    clock_gettime(CLOCK_MONOTONIC, &ts);
    *lpPerformanceCount = (int64_t)ts.tv_sec * 1000000000 + ts.tv_nsec;
    return 1;
}

/* System information */

int SystemParametersInfoW(uint32_t uiAction, uint32_t uiParam, uint16_t *pvParam, uint32_t fWinIni)
{
    uint32_t i;

    if (uiAction != SPI_GETOEMINFO || pvParam == NULL || uiParam == 0)
        return 0;
    for (i = 0; i < uiParam - 1 && OEM_INFO[i] != '\0'; i++)
        pvParam[i] = (uint16_t)OEM_INFO[i];
    pvParam[i] = 0;
    return 1;
}

/* DEVICE_ID: dwSize, dwPresetIDOffset, dwPresetIDBytes, dwPlatformIDOffset, dwPlatformIDBytes, then the bytes. */
int KernelIoControl(int32_t dwIoControlCode, void *lpInBuf, int32_t nInBufSize,
                    uint8_t *lpOutBuf, int32_t nOutBufSize, int32_t *lpBytesReturned)
{
    int32_t header[5];
    int32_t needed = (int32_t)(sizeof(header) + sizeof(PRESET_ID) + sizeof(PLATFORM_ID));

    if (dwIoControlCode != IOCTL_HAL_GET_DEVICEID)
    {
        errno = ERROR_NOT_SUPPORTED;
        return 0;
    }
    if (lpOutBuf == NULL || nOutBufSize < needed)
    {
        if (lpOutBuf != NULL && nOutBufSize >= (int32_t)sizeof(int32_t))
            memcpy(lpOutBuf, &needed, sizeof(int32_t));
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    header[0] = needed;
    header[1] = (int32_t)sizeof(header);
    header[2] = (int32_t)sizeof(PRESET_ID);
    header[3] = (int32_t)(sizeof(header) + sizeof(PRESET_ID));
    header[4] = (int32_t)sizeof(PLATFORM_ID);
    memcpy(lpOutBuf, header, sizeof(header));
    memcpy(lpOutBuf + header[1], PRESET_ID, sizeof(PRESET_ID));
    memcpy(lpOutBuf + header[3], PLATFORM_ID, sizeof(PLATFORM_ID));
    if (lpBytesReturned != NULL)
        *lpBytesReturned = needed;
    return 1;
}

/* TAPI: initialises with no line devices, so opening line 0 fails. */

int32_t lineInitializeEx(void **lphLineApp, void *hInstance, void *lpfnCallback,
                         const char *lpszFriendlyAppName, int32_t *lpdwNumDevs,
                         int32_t *lpdwAPIVersion, void *lpLineInitializeExParams)
{
    *lphLineApp = (void *)1;
    *lpdwNumDevs = 0;
    return 0;
}

int32_t lineNegotiateAPIVersion(void *hLineApp, int32_t dwDeviceID, int32_t dwAPILowVersion,
                                int32_t dwAPIHighVersion, int32_t *lpdwAPIVersion, void *lpExtensionID)
{
    *lpdwAPIVersion = dwAPIHighVersion;
    return 0;
}

int32_t lineOpen(void *hLineApp, int32_t dwDeviceID, void **lphLine, int32_t dwAPIVersion,
                 int32_t dwExtVersion, void *dwCallbackInstance, int32_t dwPrivileges,
                 int32_t dwMediaModes, void *lpCallParams)
{
    *lphLine = NULL;
    return LINEERR_BADDEVICEID;
}

int32_t lineGetGeneralInfo(void *hLine, void *lpLineGeneralInfo)
{
    return LINEERR_INVALLINEHANDLE;
}

int32_t lineClose(void *hLine)
{
    return 0;
}

int32_t lineShutdown(void *hLineApp)
{
    return 0;
}

/* Soft input panel and windows: succeed without doing anything. */

int SipShowIM(int32_t dwFlag)
{
    return 1;
}

int SipSetInfo(void *pSipInfo)
{
    return 1;
}

int SipGetInfo(void *pSipInfo)
{
    return 1;
}

int MoveWindow(void *hWnd, int32_t x, int32_t y, int32_t nWidth, int32_t nHeight, int bRepaint)
{
    return 1;
}

void *FindWindow(const char *lpClassName, const char *lpWindowName)
{
    return NULL;
}

void *GetForegroundWindow(void)
{
    return NULL;
}

void *GetCapture(void)
{
    return NULL;
}

int SHFullScreen(void *hwndRequester, uint32_t dwState)
{
    return 1;
}
