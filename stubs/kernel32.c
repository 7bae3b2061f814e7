/*
 * Stand-in for the loader functions of Windows' kernel32.dll on Linux (see README.md), built as
 * libkernel32.dll.so, the name under which .NET looks for kernel32.dll: LoadLibrary,
 * GetProcAddress and FreeLibrary on dlopen, dlsym and dlclose.
 */
#include <dlfcn.h>

void *LoadLibrary(const char *sFile)
{
	return dlopen(sFile, RTLD_NOW | RTLD_LOCAL);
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
