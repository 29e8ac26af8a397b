/*
 * Stand-in for the native watch engine library, imported by the service as "XREWatch.dll"
 * (Watch/XREWatchLoader.cs). The real engine cannot be had here. This library only answers its
 * licence check, and always refuses it: Ping returns the "not licensed" code and leaves the error
 * text as it was (null), and CreateXREWatch fails, so the service runs with its own dummy watcher.
 */
#include <stdint.h>
#include <stddef.h>

#define XREWATCH_E_NOT_LICENSED ((int32_t)0x80040112)
#define XREWATCH_E_FAIL ((int32_t)0x80004005)

int32_t Ping(void **errorInfoJson)
{
    (void)errorInfoJson;
    return XREWATCH_E_NOT_LICENSED;
}

int32_t CreateXREWatch(void **objXREWatch)
{
    if (objXREWatch != NULL)
    {
        *objXREWatch = NULL;
    }
    return XREWATCH_E_FAIL;
}
