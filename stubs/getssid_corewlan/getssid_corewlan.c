/* Stand-in for libgetssid_corewlan.dylib, the helper library that ENST/src/WifiConnection.cs
 * loads to list the nearby Wi-Fi networks, and for the radio behind it. The networks "in range"
 * are the ones the environment variable ENST_SIM_WIFI names, separated by ';' (for example
 * "Home;Office 2F"); it is read at each scan.
 * scan_ssids_json returns them as a JSON array of strings, or NULL when the variable names none;
 * free_ssids_json frees what scan_ssids_json returned. */
#include <stdlib.h>
#include <string.h>

char *scan_ssids_json(void)
{
    const char *names = getenv("ENST_SIM_WIFI");
    if (names == NULL || *names == '\0')
        return NULL;

    /* Each character takes at most 2 bytes (escaped), each name 3 more (comma and quotes). */
    char *json = malloc(strlen(names) * 4 + 8), *p = json;
    int inName = 0;
    *p++ = '[';
    for (const char *s = names;; s++) {
        if (*s == ';' || *s == '\0') {
            if (inName)
                *p++ = '"';
            inName = 0;
            if (*s == '\0')
                break;
            continue;
        }
        if (!inName) {
            if (p > json + 1)
                *p++ = ',';
            *p++ = '"';
            inName = 1;
        }
        if (*s == '"' || *s == '\\')
            *p++ = '\\';
        *p++ = *s;
    }
    *p++ = ']';
    *p = '\0';
    return json;
}

void free_ssids_json(char *json)
{
    free(json);
}
