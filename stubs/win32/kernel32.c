/* Stand-in for the Windows kernel32 calls that Back end's code makes through P/Invoke
 * (GetPrivateProfileStringW / WritePrivateProfileStringW of ZenneTo.IniFile), built as
 * libkernel32.so so that Mono on Linux answers DllImport("kernel32") with it.
 * INI files: UTF-16LE when the file starts with the FF FE mark (as IniFile creates them), else UTF-8;
 * section and key names compare without case, as on Windows. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <stdint.h>

typedef uint16_t wchar16;

/* UTF-16 (NUL-terminated) to a new UTF-8 string; NULL stays NULL. */
static char *to_utf8(const wchar16 *w)
{
	if (!w) return NULL;
	size_t n = 0; while (w[n]) n++;
	char *s = malloc(n * 3 + 1), *p = s;
	for (size_t i = 0; i < n; i++) {
		uint32_t c = w[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) { c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00); }
		if (c < 0x80) *p++ = c;
		else if (c < 0x800) { *p++ = 0xC0 | c >> 6; *p++ = 0x80 | (c & 63); }
		else if (c < 0x10000) { *p++ = 0xE0 | c >> 12; *p++ = 0x80 | (c >> 6 & 63); *p++ = 0x80 | (c & 63); }
		else { *p++ = 0xF0 | c >> 18; *p++ = 0x80 | (c >> 12 & 63); *p++ = 0x80 | (c >> 6 & 63); *p++ = 0x80 | (c & 63); }
	}
	*p = 0;
	return s;
}

/* UTF-8 to UTF-16 into out (room for max units, NUL included); returns units written without NUL. */
static size_t to_utf16(const char *s, wchar16 *out, size_t max)
{
	size_t o = 0;
	const unsigned char *p = (const unsigned char *)s;
	while (*p && o + 1 < max) {
		uint32_t c = *p++;
		if (c >= 0xF0) { c = (c & 7) << 18 | (p[0] & 63) << 12 | (p[1] & 63) << 6 | (p[2] & 63); p += 3; }
		else if (c >= 0xE0) { c = (c & 15) << 12 | (p[0] & 63) << 6 | (p[1] & 63); p += 2; }
		else if (c >= 0xC0) { c = (c & 31) << 6 | (p[0] & 63); p += 1; }
		if (c >= 0x10000) { if (o + 2 >= max) break; c -= 0x10000; out[o++] = 0xD800 + (c >> 10); out[o++] = 0xDC00 + (c & 0x3FF); }
		else out[o++] = c;
	}
	if (max) out[o] = 0;
	return o;
}

/* Reads the whole file as UTF-8 text; *utf16 tells whether it was stored as UTF-16LE. NULL if missing. */
static char *read_ini(const char *path, int *utf16)
{
	*utf16 = 0;
	FILE *f = fopen(path, "rb");
	if (!f) return NULL;
	fseek(f, 0, SEEK_END); long len = ftell(f); fseek(f, 0, SEEK_SET);
	unsigned char *b = malloc(len + 2);
	len = fread(b, 1, len, f); fclose(f);
	b[len] = b[len + 1] = 0;
	if (len >= 2 && b[0] == 0xFF && b[1] == 0xFE) {
		*utf16 = 1;
		size_t n = (len - 2) / 2;
		wchar16 *w = malloc((n + 1) * sizeof(wchar16));
		for (size_t i = 0; i < n; i++) w[i] = b[2 + 2 * i] | b[3 + 2 * i] << 8;
		w[n] = 0;
		char *s = to_utf8(w); free(w); free(b);
		return s;
	}
	if (len >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF) memmove(b, b + 3, len - 2);
	return (char *)b;
}

static int write_ini(const char *path, const char *text, int utf16)
{
	FILE *f = fopen(path, "wb");
	if (!f) return 0;
	if (utf16) {
		size_t n = strlen(text) + 1;
		wchar16 *w = malloc(n * sizeof(wchar16));
		size_t u = to_utf16(text, w, n);
		fputc(0xFF, f); fputc(0xFE, f);
		for (size_t i = 0; i < u; i++) { fputc(w[i] & 0xFF, f); fputc(w[i] >> 8, f); }
		free(w);
	} else fputs(text, f);
	fclose(f);
	return 1;
}

/* Trims spaces at both ends of [*b, *e). */
static void trim(const char **b, const char **e)
{
	while (*b < *e && (**b == ' ' || **b == '\t')) (*b)++;
	while (*e > *b && ((*e)[-1] == ' ' || (*e)[-1] == '\t' || (*e)[-1] == '\r')) (*e)--;
}

static int same(const char *b, const char *e, const char *name)
{
	size_t n = strlen(name);
	return (size_t)(e - b) == n && strncasecmp(b, name, n) == 0;
}

/* Finds key in section: returns the start of its line (and the line's end), or NULL; *sec_end gets the
 * place after the section's last line, or NULL when the section is missing. */
static const char *find(const char *text, const char *section, const char *key, const char **line_end, const char **sec_end)
{
	int in = 0;
	*sec_end = NULL;
	for (const char *l = text; *l; ) {
		const char *e = strchr(l, '\n'), *next = e ? e + 1 : l + strlen(l);
		if (!e) e = next;
		const char *b = l, *t = e; trim(&b, &t);
		if (b < t && *b == '[') {
			const char *c = memchr(b, ']', t - b);
			if (in) return NULL;
			const char *nb = b + 1, *ne = c ? c : t; trim(&nb, &ne);
			in = same(nb, ne, section);
			if (in) *sec_end = next;
		} else if (in) {
			const char *eq = memchr(b, '=', t - b);
			if (eq) {
				const char *kb = b, *ke = eq; trim(&kb, &ke);
				if (key && same(kb, ke, key)) { *line_end = next; return l; }
			}
			if (b < t) *sec_end = next;
		}
		l = next;
	}
	return NULL;
}

int GetPrivateProfileStringW(const wchar16 *section, const wchar16 *key, const wchar16 *def, wchar16 *ret, int size, const wchar16 *file)
{
	char *s = to_utf8(section), *k = to_utf8(key), *d = to_utf8(def), *p = to_utf8(file);
	int utf16; char *text = p ? read_ini(p, &utf16) : NULL;
	const char *le, *se, *line = (text && s && k) ? find(text, s, k, &le, &se) : NULL;
	size_t n;
	if (line) {
		const char *b = strchr(line, '=') + 1, *e = le;
		while (e > b && (e[-1] == '\n')) e--;
		trim(&b, &e);
		char *v = strndup(b, e - b);
		n = to_utf16(v, ret, size);
		free(v);
	} else n = to_utf16(d ? d : "", ret, size);
	free(s); free(k); free(d); free(p); free(text);
	return (int)n;
}

long WritePrivateProfileStringW(const wchar16 *section, const wchar16 *key, const wchar16 *value, const wchar16 *file)
{
	char *s = to_utf8(section), *k = to_utf8(key), *v = to_utf8(value), *p = to_utf8(file);
	int utf16, ok = 0;
	if (s && k && p) {
		char *text = read_ini(p, &utf16);
		if (!text) text = strdup("");
		const char *le, *se, *line = find(text, s, k, &le, &se);
		size_t len = strlen(text);
		char *out = malloc(len + strlen(s) + strlen(k) + (v ? strlen(v) : 0) + 16), *o = out;
		if (line) {
			o += sprintf(o, "%.*s", (int)(line - text), text);
			if (v) o += sprintf(o, "%s=%s\r\n", k, v);
			o += sprintf(o, "%s", le);
		} else if (!v) {
			o += sprintf(o, "%s", text);
		} else if (se) {
			o += sprintf(o, "%.*s", (int)(se - text), text);
			if (se > text && se[-1] != '\n') o += sprintf(o, "\r\n");
			o += sprintf(o, "%s=%s\r\n%s", k, v, se);
		} else {
			o += sprintf(o, "%s", text);
			if (len && text[len - 1] != '\n') o += sprintf(o, "\r\n");
			o += sprintf(o, "[%s]\r\n%s=%s\r\n", s, k, v);
		}
		ok = write_ini(p, out, utf16);
		free(out); free(text);
	}
	free(s); free(k); free(v); free(p);
	return ok;
}

/* Library loading (LoadLibraryW / SetDllDirectoryW / FreeLibrary) as ZenneTo's VDDK loader calls them: a library
 * is "loaded" when its file exists (the VDDK wrapper's DownloadDisks is a stand-in inside ZenneTo, so there is
 * no native code to map); the handle is a fresh number, 0 when the file is missing. */
#include <sys/stat.h>

static long next_module = 0x1000;

void *LoadLibraryW(const wchar16 *path)
{
	char *p = to_utf8(path);
	struct stat st;
	void *h = (p && stat(p, &st) == 0 && S_ISREG(st.st_mode)) ? (void *)(next_module += 0x10) : NULL;
	free(p);
	return h;
}

int SetDllDirectoryW(const wchar16 *path)
{
	char *p = to_utf8(path);
	struct stat st;
	int ok = !p || (stat(p, &st) == 0 && S_ISDIR(st.st_mode));
	free(p);
	return ok;
}

int FreeLibrary(void *h)
{
	return h != NULL;
}
