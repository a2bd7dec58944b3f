/*
 * Stand-in for the Windows shell32.dll on a host without Windows (Mono loads it as
 * libshell32.so). Only SHGetFolderPath for CSIDL_COMMON_DOCUMENTS: the all-users Documents
 * folder is $PUBLIC/Documents (PUBLIC names the all-users profile folder, as on Windows), or
 * /tmp/Public/Documents when PUBLIC is unset.
 */
#include <stdio.h>
#include <stdlib.h>

#define CSIDL_COMMON_DOCUMENTS 0x002e
#define MAX_PATH 260
#define S_OK 0
#define E_INVALIDARG 0x80070057

int SHGetFolderPath(void *hwndOwner, int nFolder, void *hToken, unsigned int dwFlags, char *pszPath)
{
    const char *publicFolder = getenv("PUBLIC");

    if (nFolder != CSIDL_COMMON_DOCUMENTS || !pszPath)
        return (int)E_INVALIDARG;
    snprintf(pszPath, MAX_PATH, "%s/Documents", publicFolder && *publicFolder ? publicFolder : "/tmp/Public");
    return S_OK;
}
