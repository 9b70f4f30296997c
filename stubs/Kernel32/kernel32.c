/* Stand-in for the Windows kernel32.dll calls the program imports (not available under Mono):
   the high-resolution counter, the tick count and GetLongPathName, mapped by the dllmap in
   dmPlayer.exe.config. */
#include <stdint.h>
#include <string.h>
#include <time.h>

static int64_t now_ns(void)
{
	struct timespec ts;
	clock_gettime(CLOCK_MONOTONIC, &ts);
	return (int64_t)ts.tv_sec * 1000000000LL + ts.tv_nsec;
}

int QueryPerformanceCounter(int64_t *count)
{
	*count = now_ns();
	return 1;
}

int QueryPerformanceFrequency(int64_t *frequency)
{
	*frequency = 1000000000LL;
	return 1;
}

uint32_t GetTickCount(void)
{
	return (uint32_t)(now_ns() / 1000000LL);
}

/* Linux paths have no short form: the path is handed back as given. Like Windows, it returns
   the length copied, or the size needed when the buffer is too small. */
int GetLongPathName(const char *path, char *longPath, int longPathLength)
{
	int n = (int)strlen(path);
	if (n >= longPathLength)
		return n + 1;
	memcpy(longPath, path, n + 1);
	return n;
}
