/*
 * Stands in for kernel32.dll's GetPrivateProfileStringW on Linux, where Mono has no kernel32: the
 * company editor's IniFileReader P/Invokes it to read Companies.ini and Registration.ini, and the
 * exe's config maps KERNEL32.DLL to this library (dllmap). It reads the INI file for real, with
 * Windows' rules: section and key names match case-insensitively, the first match wins, values are
 * trimmed and lose one pair of enclosing quotes, a NULL section lists the section names and a NULL
 * key lists the section's keys (each NUL-terminated, the list ending in a second NUL), and a result
 * longer than the buffer is cut as Windows cuts it. The file is read as ANSI (Latin-1) text.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>

typedef uint16_t wchar;

static size_t wlen(const wchar *s) { size_t n = 0; while (s[n]) n++; return n; }

static int wlower(int c) { return (c >= 'A' && c <= 'Z') ? c + 32 : c; }

/* Compares a UTF-16 name with n Latin-1 characters, ignoring case. */
static int same_name(const wchar *name, const unsigned char *s, size_t n)
{
    size_t i;
    if (wlen(name) != n) return 0;
    for (i = 0; i < n; i++)
        if (wlower(name[i]) != wlower(s[i])) return 0;
    return 1;
}

static char *utf8_path(const wchar *w)
{
    char *out = malloc(wlen(w) * 3 + 1), *p = out;
    for (; *w; w++) {
        if (*w < 0x80) *p++ = (char)*w;
        else if (*w < 0x800) { *p++ = 0xC0 | (*w >> 6); *p++ = 0x80 | (*w & 0x3F); }
        else { *p++ = 0xE0 | (*w >> 12); *p++ = 0x80 | ((*w >> 6) & 0x3F); *p++ = 0x80 | (*w & 0x3F); }
    }
    *p = 0;
    return out;
}

static unsigned char *read_file(const wchar *fileName, size_t *size)
{
    char *path = utf8_path(fileName);
    FILE *f = fopen(path, "rb");
    unsigned char *data = NULL;
    free(path);
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    *size = (size_t)ftell(f);
    fseek(f, 0, SEEK_SET);
    data = malloc(*size + 1);
    *size = fread(data, 1, *size, f);
    fclose(f);
    return data;
}

static void trim(const unsigned char **s, const unsigned char **e)
{
    while (*s < *e && (**s == ' ' || **s == '\t')) (*s)++;
    while (*e > *s && ((*e)[-1] == ' ' || (*e)[-1] == '\t' || (*e)[-1] == '\r')) (*e)--;
}

/* Appends one string to a NUL-separated list in buf; returns 0 when it no longer fits. */
static int append(wchar *buf, uint32_t size, uint32_t *pos, const unsigned char *s, size_t n)
{
    size_t i;
    for (i = 0; i < n; i++) {
        if (*pos + 2 >= size) return 0;
        buf[(*pos)++] = s[i];
    }
    buf[(*pos)++] = 0;
    return 1;
}

uint32_t GetPrivateProfileStringW(const wchar *appName, const wchar *keyName, const wchar *defaultValue,
                                  wchar *returned, uint32_t size, const wchar *fileName)
{
    size_t length = 0;
    unsigned char *data = read_file(fileName, &length);
    const unsigned char *p = data, *end = data + length;
    int inSection = 0, full = 0, listing = (appName == NULL || keyName == NULL);
    uint32_t pos = 0;
    const unsigned char *value = NULL, *valueEnd = NULL;

    if (size == 0) { free(data); return 0; }
    if (data && length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF) p += 3;
    while (data && p < end) {
        const unsigned char *line = p, *lineEnd, *eq;
        while (p < end && *p != '\n') p++;
        lineEnd = p++;
        trim(&line, &lineEnd);
        if (line == lineEnd || *line == ';') continue;
        if (*line == '[') {
            const unsigned char *name = line + 1, *nameEnd = memchr(name, ']', lineEnd - name);
            if (!nameEnd) nameEnd = lineEnd;
            trim(&name, &nameEnd);
            if (appName == NULL) { if ((full = !append(returned, size, &pos, name, nameEnd - name))) break; }
            else if (inSection) break;
            else inSection = same_name(appName, name, nameEnd - name);
            continue;
        }
        if (!inSection || !(eq = memchr(line, '=', lineEnd - line))) continue;
        {
            const unsigned char *key = line, *keyEnd = eq;
            trim(&key, &keyEnd);
            if (keyName == NULL) { if ((full = !append(returned, size, &pos, key, keyEnd - key))) break; }
            else if (same_name(keyName, key, keyEnd - key)) {
                value = eq + 1; valueEnd = lineEnd;
                trim(&value, &valueEnd);
                if (valueEnd - value >= 2 && (*value == '"' || *value == '\'') && valueEnd[-1] == *value) { value++; valueEnd--; }
                break;
            }
        }
    }

    if (listing) {
        free(data);
        if (size < 2) { returned[0] = 0; return 0; }
        if (full) { returned[size - 2] = 0; returned[size - 1] = 0; return size - 2; }
        returned[pos] = 0;
        return pos;
    }
    if (value == NULL) {
        size_t n = defaultValue ? wlen(defaultValue) : 0;
        while (n > 0 && defaultValue[n - 1] == ' ') n--;
        for (pos = 0; pos < n && pos + 1 < size; pos++) returned[pos] = defaultValue[pos];
    } else {
        for (pos = 0; value + pos < valueEnd && pos + 1 < size; pos++) returned[pos] = value[pos];
    }
    returned[pos] = 0;
    free(data);
    return pos;
}
