/*
 * Stand-in for the Windows wtsapi32.dll on a host without Windows (Mono loads it as
 * libwtsapi32.so). The user of console session 1 is the user running the process.
 */
#include <pwd.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define WTSUserName 5

/* Only WTSUserName of session 1: a malloc'd copy of the login name, and its byte count with the
   terminator. Anything else: FALSE. */
int WTSQuerySessionInformation(void *hServer, int sessionId, int infoClass, char **ppBuffer, int *pBytesReturned)
{
    struct passwd *user = getpwuid(getuid());

    *ppBuffer = NULL;
    *pBytesReturned = 0;
    if (sessionId != 1 || infoClass != WTSUserName || !user || !(*ppBuffer = strdup(user->pw_name)))
        return 0;
    *pBytesReturned = (int)strlen(user->pw_name) + 1;
    return 1;
}

void WTSFreeMemory(void *memory)
{
    free(memory);
}
