/*
 * Stand-in for the Windows sign-in of advapi32.dll on a host without Windows (Mono loads it as
 * libadvapi32.so). LogonUser accepts only an account listed in the file named by LOGON_ACCOUNTS,
 * one "DOMAIN\user:password" a line; domain and user ignore case, the password is exact.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

int LogonUser(const char *user, const char *domain, const char *password, int logonType, int logonProvider, void **token)
{
    const char *accountsFile = getenv("LOGON_ACCOUNTS");
    char line[1024];
    char *slash, *colon;
    int accepted = 0;
    FILE *accounts;

    if (!accountsFile || !user || !password || !(accounts = fopen(accountsFile, "r")))
        return 0;
    while (!accepted && fgets(line, sizeof line, accounts))
    {
        line[strcspn(line, "\r\n")] = '\0';
        if (!(slash = strchr(line, '\\')) || !(colon = strchr(slash, ':')))
            continue;
        *slash = *colon = '\0';
        accepted = strcasecmp(line, domain ? domain : "") == 0 && strcasecmp(slash + 1, user) == 0 && strcmp(colon + 1, password) == 0;
    }
    fclose(accounts);
    if (accepted && token)
        *token = (void *)1;
    return accepted;
}
