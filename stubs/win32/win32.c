/* Replacement of the Windows DLLs that the launcher's DllImports name, built into libkernel32.so and libuser32.so:
   kernel32's GetPrivateProfileString / WritePrivateProfileString read and write real ini files (UTF-8 text,
   section and key names case-insensitive as on Windows); user32's SendMessage stands in for the platform's
   window (a host program) and prints the WM_COPYDATA message that it receives. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct
{
    intptr_t dwData;
    int cbData;
    const char *lpData;
} COPYDATASTRUCT;

static char *load(const char *path)
{
    FILE *file = fopen(path, "rb");
    if (!file)
        return NULL;
    fseek(file, 0, SEEK_END);
    long size = ftell(file);
    rewind(file);
    char *text = malloc(size + 1);
    text[fread(text, 1, size, file)] = 0;
    fclose(file);
    return text;
}

static char *next_line(char *line)
{
    char *end = strchr(line, '\n');
    return end ? end + 1 : line + strlen(line);
}

/* Returns the line of key in [section], or NULL with *end after the section's last entry (NULL: no section). */
static char *find(char *text, const char *section, const char *key, char **end)
{
    size_t section_len = strlen(section), key_len = strlen(key);
    int inside = 0;
    *end = NULL;
    for (char *line = text; *line; line = next_line(line))
    {
        if (*line == '[')
        {
            if (inside)
                return NULL;
            inside = strncasecmp(line + 1, section, section_len) == 0 && line[section_len + 1] == ']';
            if (inside)
                *end = next_line(line);
        }
        else if (inside && strncasecmp(line, key, key_len) == 0 && line[key_len] == '=')
            return line;
        else if (inside && *line != '\n' && *line != '\r')
            *end = next_line(line);
    }
    return NULL;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *result, int size,
                            const char *path)
{
    char *text = load(path), *end;
    char *line = text ? find(text, section, key, &end) : NULL;
    const char *value = line ? line + strlen(key) + 1 : def ? def : "";
    size_t length = line ? strcspn(value, "\r\n") : strlen(value);
    if (size <= 0)
        length = 0;
    else if (length > (size_t)size - 1)
        length = size - 1;
    memcpy(result, value, length);
    if (size > 0)
        result[length] = 0;
    free(text);
    return (int)length;
}

long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    char *text = load(path), *end;
    if (!text)
        text = calloc(1, 1);
    char *line = find(text, section, key, &end);
    char *rest = line ? next_line(line) : end ? end : text + strlen(text);
    FILE *file = fopen(path, "wb");
    if (!file)
    {
        free(text);
        return 0;
    }
    fwrite(text, 1, (line ? line : rest) - text, file);
    if (!line && !end)
        fprintf(file, "%s[%s]\n", rest > text && rest[-1] != '\n' ? "\n" : "", section);
    fprintf(file, "%s=%s\n", key, value);
    fputs(rest, file);
    fclose(file);
    free(text);
    return 1;
}

long SendMessage(intptr_t hWnd, unsigned int msg, intptr_t wParam, COPYDATASTRUCT *data)
{
    printf("SendMessage hWnd=%ld msg=0x%x wParam=%ld dwData=%ld data=%s\n", (long)hWnd, msg, (long)wParam,
           (long)data->dwData, data->cbData > 0 ? data->lpData : "");
    fflush(stdout);
    return 1;
}
