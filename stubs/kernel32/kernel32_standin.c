/*
 * Stand-in for the two kernel32.dll functions the profiler API calls that Mono has no mapping
 * for: OutputDebugString (the debugger log, here stderr) and IsWow64Process (no 32-bit emulation
 * here: always "not WOW64"). Built by gcc into libkernel32standin.so (kernel32.targets); the
 * <assembly>.config files beside it map these two entries of kernel32.dll to it for Mono.
 */
#include <stdio.h>

void OutputDebugString(const char *text)
{
    fputs(text ? text : "", stderr);
    fflush(stderr);
}

int IsWow64Process(void *process, int *wow64)
{
    (void)process;
    *wow64 = 0;
    return 1;
}
