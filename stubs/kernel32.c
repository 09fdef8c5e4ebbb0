/*
 * Stand-in for the three kernel32 functions that Costura.AssemblyLoader calls to preload the
 * native library it extracts: not Windows, just enough of them on Linux. Built by the library's
 * project with gcc into libkernel32.so; Telbetec.FiscalPrinterComm.dll.config points Mono's
 * kernel32.dll at it. Mono passes the strings of CharSet.Unicode as UTF-16LE.
 */
#include <dlfcn.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>

#define API __attribute__((visibility("default")))

static char directory[4096];
static unsigned int error_mode;

static void to_utf8(const uint16_t *text, char *out, size_t size)
{
	size_t n = 0;
	for (; text && *text && n + 3 < size; text++) {
		uint32_t c = *text;
		if (c < 0x80) {
			out[n++] = (char)c;
		} else if (c < 0x800) {
			out[n++] = (char)(0xC0 | c >> 6);
			out[n++] = (char)(0x80 | (c & 0x3F));
		} else {
			out[n++] = (char)(0xE0 | c >> 12);
			out[n++] = (char)(0x80 | (c >> 6 & 0x3F));
			out[n++] = (char)(0x80 | (c & 0x3F));
		}
	}
	out[n] = 0;
}

/* Remembers the folder that a library named without one is loaded from. */
API int SetDllDirectoryW(const uint16_t *path)
{
	to_utf8(path, directory, sizeof directory);
	errno = 0;
	return 1;
}

/* Returns the mode it replaces. */
API unsigned int SetErrorMode(unsigned int mode)
{
	unsigned int previous = error_mode;
	error_mode = mode;
	return previous;
}

/*
 * Loads the library and returns its handle, or null when it cannot be loaded. Mono keeps errno
 * as the last error of these imports, so a load that succeeds leaves none.
 */
API void *LoadLibraryW(const uint16_t *name)
{
	char file[4096], path[8192];
	void *library;
	to_utf8(name, file, sizeof file);
	if (file[0] != '/' && directory[0]) {
		snprintf(path, sizeof path, "%s/%s", directory, file);
		library = dlopen(path, RTLD_NOW);
	} else {
		library = dlopen(file, RTLD_NOW);
	}
	if (library)
		errno = 0;
	return library;
}
