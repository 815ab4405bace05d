/* Stand-in for the Windows ntdll call that ZenneTo.Utilities makes through P/Invoke (RtlGetVersion),
 * built as libntdll.so so that Mono on Linux answers DllImport("ntdll.dll") with it.
 * It reports this machine's kernel version (uname) in the OSVERSIONINFOEXW layout. */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/utsname.h>

typedef struct {
	uint32_t dwOSVersionInfoSize, dwMajorVersion, dwMinorVersion, dwBuildNumber, dwPlatformId;
	uint16_t szCSDVersion[128];
	int16_t wServicePackMajor, wServicePackMinor, wSuiteMask;
	uint8_t wProductType, wReserved;
} OSVERSIONINFOEXW;

int RtlGetVersion(OSVERSIONINFOEXW *info)
{
	struct utsname u;
	unsigned major = 0, minor = 0, build = 0;
	if (uname(&u) == 0)
		sscanf(u.release, "%u.%u.%u", &major, &minor, &build);
	info->dwMajorVersion = major;
	info->dwMinorVersion = minor;
	info->dwBuildNumber = build;
	info->dwPlatformId = 2;
	memset(info->szCSDVersion, 0, sizeof info->szCSDVersion);
	info->wServicePackMajor = info->wServicePackMinor = info->wSuiteMask = 0;
	info->wProductType = 1;
	return 0;
}
