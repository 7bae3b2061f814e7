/*
 * Stand-in for the loader functions of Windows' kernel32.dll on Linux (see README.md), built as
 * libkernel32.dll.so, the name under which .NET looks for kernel32.dll: LoadLibrary,
 * GetProcAddress and FreeLibrary on dlopen, dlsym and dlclose, and SetDllDirectoryW.
 */
#include <dlfcn.h>
#include "wfrutf16.h"

/* LoadLibraryW: WfrControl binds LoadLibrary with UTF-16 strings, and .NET on Linux asks for the
   name as written, without the W that Windows adds. */
void *LoadLibrary(const WCHAR *sFile)
{
	return dlopen(u8(sFile), RTLD_NOW | RTLD_LOCAL);
}

void *GetProcAddress(void *hModule, const char *sName)
{
	return dlsym(hModule, sName);
}

/* Nonzero on success, as in Windows. */
int FreeLibrary(void *hModule)
{
	return dlclose(hModule) == 0;
}

/* The empty folder that WfrControl passes takes the current folder out of Windows' search order;
   dlopen never looks there for a bare name, so nothing is left to do. Nonzero on success. */
int SetDllDirectoryW(const WCHAR *sPath)
{
	return 1;
}
