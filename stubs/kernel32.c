/* Stand-in for Windows' kernel32, off Windows: only the two profile (ini file) functions that
   src/Program.cs imports. Strings come as UTF-16; the file is UTF-8, its name used as given. */
#include <ctype.h>
#include <iconv.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <uchar.h>

static char *convert(const char *to, const char *from, const char *in, size_t len, size_t *outLen)
{
    size_t size = len * 2 + 4, left = size;
    char *out = calloc(size, 1), *next = out, *source = (char *)in;
    iconv_t cd = iconv_open(to, from);
    iconv(cd, &source, &len, &next, &left);
    iconv_close(cd);
    *outLen = size - left;
    return out;
}

static char *utf8(const char16_t *text)
{
    size_t len = 0, outLen;
    while (text[len]) len++;
    return convert("UTF-8", "UTF-16LE", (const char *)text, len * 2, &outLen);
}

static char *readAll(const char *fileName)
{
    FILE *file = fopen(fileName, "rb");
    if (!file) return NULL;
    size_t len = 0, size = 4096, n;
    char *text = malloc(size);
    while ((n = fread(text + len, 1, size - len - 2, file)) > 0)
        if (size - (len += n) < 4096) text = realloc(text, size *= 2);
    fclose(file);
    if (len && text[len - 1] != '\n') text[len++] = '\n';
    text[len] = 0;
    return text;
}

static void trim(char **start, char **end)
{
    while (*start < *end && isspace((unsigned char)**start)) ++*start;
    while (*end > *start && isspace((unsigned char)(*end)[-1])) --*end;
}

static int same(char *start, char *end, const char *name)
{
    trim(&start, &end);
    return (size_t)(end - start) == strlen(name) && !strncasecmp(start, name, end - start);
}

/* Returns the line of key in section, or NULL; *end is where the section's last line ends, or NULL. */
static char *find(char *text, const char *section, const char *key, char **end)
{
    int inSection = 0;
    *end = NULL;
    for (char *line = text, *next; *line; line = next) {
        char *start = line, *sign;
        next = strchr(line, '\n') + 1;
        while (start < next && isspace((unsigned char)*start)) start++;
        if (start == next) continue;
        if (*start == '[') {
            char *close = memchr(start, ']', next - start);
            inSection = close && same(start + 1, close, section);
        } else if (inSection && (sign = memchr(line, '=', next - line)) && same(line, sign, key))
            return line;
        if (inSection) *end = next;
    }
    return NULL;
}

int GetPrivateProfileString(const char16_t *section, const char16_t *key, const char16_t *fallback,
    char16_t *buffer, int size, const char16_t *fileName)
{
    char *name = utf8(fileName), *sectionName = utf8(section), *keyName = utf8(key), *end, *line = NULL;
    char *text = readAll(name), *value = NULL;
    size_t len = 0;
    if (text) line = find(text, sectionName, keyName, &end);
    if (line) {
        char *start = strchr(line, '=') + 1, *stop = strchr(start, '\n');
        trim(&start, &stop);
        value = convert("UTF-16LE", "UTF-8", start, stop - start, &len);
        len /= 2;
    } else
        while (fallback[len]) len++;
    if (len > (size_t)size - 1) len = size - 1;
    memcpy(buffer, value ? (char16_t *)value : fallback, len * 2);
    buffer[len] = 0;
    free(name); free(sectionName); free(keyName); free(text); free(value);
    return (int)len;
}

long WritePrivateProfileString(const char16_t *section, const char16_t *key, const char16_t *value,
    const char16_t *fileName)
{
    char *name = utf8(fileName), *sectionName = utf8(section), *keyName = utf8(key), *text = readAll(name);
    char *entry = utf8(value), *end, *from, *to;
    if (!text) text = calloc(1, 1);
    char *line = find(text, sectionName, keyName, &end);
    if (line) { from = line; to = strchr(line, '\n') + 1; }
    else from = to = end ? end : text + strlen(text);
    FILE *file = fopen(name, "wb");
    long written = file != NULL;
    if (file) {
        fwrite(text, 1, from - text, file);
        if (!line && !end) fprintf(file, "[%s]\n", sectionName);
        fprintf(file, "%s=%s\n%s", keyName, entry, to);
        written = fclose(file) == 0;
    }
    free(name); free(sectionName); free(keyName); free(text); free(entry);
    return written;
}
