/* Stand-in for Windows' Kernel32.dll Beep, which Mono lacks: rings the terminal bell.
   Built into libKernel32.so; SELBERO.DTM.dll.config maps Kernel32.dll's Beep to it. */
#include <stdio.h>

int Beep(unsigned int frequency, unsigned int duration)
{
    fputc('\a', stderr);
    fflush(stderr);
    return 1;
}
