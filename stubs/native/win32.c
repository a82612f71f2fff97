/*
 * Stand-in for the Win32 functions the program calls through platform invoke
 * (src/Utilities/NativeMethods.cs): GetPrivateProfileString (kernel32), SendMessage, SetParent and
 * the clipboard functions (user32), CopyEnhMetaFile, DeleteEnhMetaFile and DeleteObject (gdi32).
 * Mono loads it in their place through the <dllmap> lines of src/App.config.
 * GetPrivateProfileString reads the ini file; the other functions do nothing and return what
 * Windows returns when a call has no effect. Strings are UTF-8, as Mono marshals them on Linux.
 * Build: gcc -shared -fPIC -o libwin32.so win32.c
 */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

static char *trim(char *s)
{
    char *end;

    while (isspace((unsigned char)*s))
        s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1]))
        *--end = '\0';
    return s;
}

/* Copies at most size - 1 characters and a NUL, as Windows truncates; returns the characters copied. */
static int copy_out(char *buffer, const char *value, int size)
{
    int n = (int)strlen(value);

    if (size <= 0)
        return 0;
    if (n > size - 1)
        n = size - 1;
    memcpy(buffer, value, n);
    buffer[n] = '\0';
    return n;
}

/*
 * Finds key= in [section] (names compared without case, blanks around names and values dropped,
 * one pair of enclosing quotes removed); copies the default when the file, section or key is missing.
 */
int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *buffer, int size, const char *file)
{
    char line[4096];
    int in_section = 0;
    FILE *f = fopen(file, "r");

    while (f != NULL && fgets(line, sizeof line, f) != NULL)
    {
        char *s = trim(line), *eq, *value;
        size_t n;

        if (*s == '[')
        {
            char *close = strchr(s, ']');
            if (close != NULL)
            {
                *close = '\0';
                in_section = strcasecmp(trim(s + 1), section) == 0;
            }
            continue;
        }
        if (!in_section || *s == ';' || (eq = strchr(s, '=')) == NULL)
            continue;
        *eq = '\0';
        if (strcasecmp(trim(s), key) != 0)
            continue;
        value = trim(eq + 1);
        n = strlen(value);
        if (n >= 2 && (value[0] == '"' || value[0] == '\'') && value[n - 1] == value[0])
        {
            value[n - 1] = '\0';
            value++;
        }
        fclose(f);
        return copy_out(buffer, value, size);
    }
    if (f != NULL)
        fclose(f);
    return copy_out(buffer, def != NULL ? def : "", size);
}

void *SendMessage(void *hwnd, unsigned int msg, uintptr_t wparam, intptr_t lparam)
{
    return NULL;
}

void *SetParent(void *child, void *new_parent)
{
    return NULL;
}

int OpenClipboard(void *owner)
{
    return 0;
}

int EmptyClipboard(void)
{
    return 0;
}

void *SetClipboardData(unsigned int format, void *data)
{
    return NULL;
}

int CloseClipboard(void)
{
    return 0;
}

void *CopyEnhMetaFile(void *source, const char *file)
{
    return NULL;
}

int DeleteEnhMetaFile(void *emf)
{
    return 0;
}

int DeleteObject(void *object)
{
    return 0;
}
