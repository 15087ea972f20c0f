/*
 * Replacement for the Windows profile API of kernel32, built as libkernel32.so beside the exe.
 * Only GetPrivateProfileString with a section and a key: names ignore case, the value is
 * trimmed, the default is copied when the file, section or key is missing, and the result is
 * cut to size - 1 characters. A backslash in the path is a folder separator, as on Windows.
 */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

static char *trim(char *text)
{
    while (isspace((unsigned char)*text))
        text++;
    char *end = text + strlen(text);
    while (end > text && isspace((unsigned char)end[-1]))
        *--end = '\0';
    return text;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *buffer, int size, const char *path)
{
    const char *value = def ? def : "";
    char line[4096];
    int inSection = 0;
    char fileName[4096];
    snprintf(fileName, sizeof fileName, "%s", path);
    for (char *c = fileName; *c; c++)
        if (*c == '\\')
            *c = '/';
    FILE *file = fopen(fileName, "r");
    while (file && fgets(line, sizeof line, file))
    {
        char *text = trim(line);
        char *close = strchr(text, ']');
        if (*text == '[' && close)
        {
            *close = '\0';
            inSection = strcasecmp(trim(text + 1), section) == 0;
            continue;
        }
        char *equals = strchr(text, '=');
        if (inSection && equals)
        {
            *equals = '\0';
            if (strcasecmp(trim(text), key) == 0)
            {
                value = trim(equals + 1);
                break;
            }
        }
    }
    int length = 0;
    if (size > 0)
    {
        length = strlen(value) < (size_t)size ? (int)strlen(value) : size - 1;
        memmove(buffer, value, length);
        buffer[length] = '\0';
    }
    if (file)
        fclose(file);
    return length;
}
