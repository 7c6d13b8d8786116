/* Stand-in for Windows' kernel32.dll GetDiskFreeSpaceEx (called by QualityPref), answered from statvfs. */
#include <stdint.h>
#include <sys/statvfs.h>

int GetDiskFreeSpaceEx(const char *directory, uint64_t *freeBytesAvailable, uint64_t *totalBytes, uint64_t *totalFreeBytes)
{
    struct statvfs s;
    if (directory == 0 || statvfs(directory, &s) != 0)
        return 0;
    *freeBytesAvailable = (uint64_t)s.f_bavail * s.f_frsize;
    *totalBytes = (uint64_t)s.f_blocks * s.f_frsize;
    *totalFreeBytes = (uint64_t)s.f_bfree * s.f_frsize;
    return 1;
}
