/*
 * Stand-in for the function of Windows' kernel32.dll that Proto calls, for running under Mono
 * (Mono loads it as libkernel32.so from beside Proto.exe): CreateSymbolicLink makes a symbolic
 * link with symlink(2); the flag for a folder makes no difference here.
 */
#include <unistd.h>

int CreateSymbolicLink(const char *link, const char *target, int flags)
{
    (void)flags;
    return symlink(target, link) == 0;
}
