/*
 * Stand-in for the Windows desktop (user32, comctl32, shlwapi, shell32) that WPS
 * calls through P/Invoke. Mono maps those DLL names to this library (WPS.exe.config).
 *  - StrCmpLogicalW: the real natural-order, case-insensitive comparison.
 *  - SystemParametersInfo(SPI_SETDESKWALLPAPER): reports the wallpaper path on stderr.
 *  - SHFileOperation(FO_DELETE, FOF_ALLOWUNDO): moves each path to the user's trash
 *    ($XDG_DATA_HOME/Trash or ~/.local/share/Trash), so it can be brought back.
 *  - On load it makes sure the registry key HKCU\Control Panel\Desktop exists (Mono
 *    keeps it as a folder), as it always does on Windows.
 *  - Everything else (window messages, properties, enumeration, drag images,
 *    foreground) does nothing and lets the program run.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <errno.h>
#include <time.h>
#include <sys/stat.h>

typedef uint16_t WCHAR;

static void mkdirs(const char *path)
{
	char buf[4096];
	snprintf(buf, sizeof buf, "%s", path);
	for (char *p = buf + 1; *p; p++) {
		if (*p == '/') { *p = 0; mkdir(buf, 0755); *p = '/'; }
	}
	mkdir(buf, 0755);
}

__attribute__((constructor)) static void desktop_init(void)
{
	const char *home = getenv("HOME");
	char path[4096];
	if (!home) return;
	snprintf(path, sizeof path, "%s/.mono/registry/CurrentUser/control panel/desktop", home);
	mkdirs(path);
}

/* ---- shlwapi ---- */
static WCHAR fold(WCHAR c)
{
	if ((c >= 'A' && c <= 'Z') || (c >= 0xFF21 && c <= 0xFF3A)) return c + 0x20;
	return c;
}

static int isdigitw(WCHAR c) { return c >= '0' && c <= '9'; }

int StrCmpLogicalW(const WCHAR *a, const WCHAR *b)
{
	while (*a && *b) {
		if (isdigitw(*a) && isdigitw(*b)) {
			while (*a == '0') a++;
			while (*b == '0') b++;
			size_t la = 0, lb = 0;
			while (isdigitw(a[la])) la++;
			while (isdigitw(b[lb])) lb++;
			if (la != lb) return la < lb ? -1 : 1;
			for (size_t i = 0; i < la; i++)
				if (a[i] != b[i]) return a[i] < b[i] ? -1 : 1;
			a += la; b += lb;
		} else {
			WCHAR ca = fold(*a), cb = fold(*b);
			if (ca != cb) return ca < cb ? -1 : 1;
			a++; b++;
		}
	}
	return *a ? 1 : (*b ? -1 : 0);
}

/* ---- user32 ---- */
int SystemParametersInfo(int action, int param, const char *pv, int winini)
{
	if (action == 20) fprintf(stderr, "SystemParametersInfo: SPI_SETDESKWALLPAPER %s\n", pv ? pv : "");
	return 1;
}

intptr_t SendMessage(void *hwnd, int msg, intptr_t wparam, intptr_t lparam) { return 0; }
int GetProp(void *hwnd, const char *name) { return 0; }
int SetProp(void *hwnd, const char *name, int data) { return 1; }
int RemoveProp(void *hwnd, const char *name) { return 0; }
int SetForegroundWindow(void *hwnd) { return 1; }
int ShowWindowAsync(void *hwnd, int cmd) { return 1; }
int IsIconic(void *hwnd) { return 0; }
int EnumWindows(void *proc, int lparam) { return 1; }
uint32_t GetWindowThreadProcessId(void *hwnd, int *pid) { if (pid) *pid = 0; return 0; }
void *GetDesktopWindow(void) { return 0; }

/* ---- comctl32 ---- */
int InitCommonControls(void) { return 1; }
int ImageList_BeginDrag(void *himl, int i, int dx, int dy) { return 1; }
int ImageList_DragMove(int x, int y) { return 1; }
void ImageList_EndDrag(void) { }
int ImageList_DragEnter(void *hwnd, int x, int y) { return 1; }
int ImageList_DragLeave(void *hwnd) { return 1; }
int ImageList_DragShowNolock(int show) { return 1; }

/* ---- shell32 ---- */
typedef struct {
	void *hwnd;
	uint32_t wFunc;
	const WCHAR *pFrom;
	const WCHAR *pTo;
	uint16_t fFlags;
	int32_t fAnyOperationsAborted;
	void *hNameMappings;
	const WCHAR *lpszProgressTitle;
} SHFILEOPSTRUCTW;

/* UTF-16 -> UTF-8; returns the number of WCHARs read (up to the terminating 0) */
static size_t to_utf8(const WCHAR *s, char *out, size_t size)
{
	size_t i = 0, o = 0;
	for (; s[i] && o + 4 < size; i++) {
		uint32_t c = s[i];
		if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
		if (c < 0x80) out[o++] = c;
		else if (c < 0x800) { out[o++] = 0xC0 | c >> 6; out[o++] = 0x80 | (c & 0x3F); }
		else if (c < 0x10000) { out[o++] = 0xE0 | c >> 12; out[o++] = 0x80 | (c >> 6 & 0x3F); out[o++] = 0x80 | (c & 0x3F); }
		else { out[o++] = 0xF0 | c >> 18; out[o++] = 0x80 | (c >> 12 & 0x3F); out[o++] = 0x80 | (c >> 6 & 0x3F); out[o++] = 0x80 | (c & 0x3F); }
	}
	out[o] = 0;
	return i;
}

static void quote(const char *s, char *out, size_t size)
{
	size_t o = 0;
	out[o++] = '\'';
	for (; *s && o + 5 < size; s++) {
		if (*s == '\'') { memcpy(out + o, "'\\''", 4); o += 4; }
		else out[o++] = *s;
	}
	out[o++] = '\'';
	out[o] = 0;
}

static int move_to_trash(const char *path)
{
	char trash[4096], files[4096], info[4096], dst[4096], name[1024];
	const char *xdg = getenv("XDG_DATA_HOME"), *home = getenv("HOME");
	if (xdg && *xdg) snprintf(trash, sizeof trash, "%s/Trash", xdg);
	else snprintf(trash, sizeof trash, "%s/.local/share/Trash", home ? home : "/tmp");
	snprintf(files, sizeof files, "%s/files", trash);
	snprintf(info, sizeof info, "%s/info", trash);
	mkdirs(files);
	mkdirs(info);

	const char *base = strrchr(path, '/');
	base = base ? base + 1 : path;
	struct stat st;
	snprintf(name, sizeof name, "%s", base);
	for (int n = 2; snprintf(dst, sizeof dst, "%s/%s", files, name), lstat(dst, &st) == 0; n++)
		snprintf(name, sizeof name, "%s.%d", base, n);

	if (rename(path, dst) != 0) {
		if (errno != EXDEV) return -1;
		char cmd[8400], qs[4100], qd[4100];
		quote(path, qs, sizeof qs);
		quote(dst, qd, sizeof qd);
		snprintf(cmd, sizeof cmd, "cp -a %s %s && rm -rf %s", qs, qd, qs);
		if (system(cmd) != 0) return -1;
	}

	char infopath[4200];
	snprintf(infopath, sizeof infopath, "%s/%s.trashinfo", info, name);
	FILE *f = fopen(infopath, "w");
	if (f) {
		char date[32];
		time_t t = time(NULL);
		strftime(date, sizeof date, "%Y-%m-%dT%H:%M:%S", localtime(&t));
		fprintf(f, "[Trash Info]\nPath=");
		for (const unsigned char *p = (const unsigned char *)path; *p; p++) {
			if ((*p >= 'a' && *p <= 'z') || (*p >= 'A' && *p <= 'Z') || (*p >= '0' && *p <= '9') || strchr("/-_.~", *p)) fputc(*p, f);
			else fprintf(f, "%%%02X", *p);
		}
		fprintf(f, "\nDeletionDate=%s\n", date);
		fclose(f);
	}
	return 0;
}

int SHFileOperation(SHFILEOPSTRUCTW *op)
{
	int result = 0;
	char path[4096];
	if (op->wFunc != 3 /* FO_DELETE */ || !op->pFrom) return 1;
	for (const WCHAR *p = op->pFrom; *p; ) {
		p += to_utf8(p, path, sizeof path) + 1;
		if (move_to_trash(path) != 0) {
			fprintf(stderr, "SHFileOperation: cannot move %s to the trash\n", path);
			result = 1;
		}
	}
	op->fAnyOperationsAborted = result;
	return result;
}
