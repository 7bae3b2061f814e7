/*
 * Stand-in for the report engine library wfr2025c.dll (see README.md): an ELF shared object that
 * exports every Wfr_* function that WfrControl binds, cdecl, with UTF-16 strings. It renders
 * nothing: each object keeps its report state as the lines of a listing, and an output writes
 * that listing with the call's mode and options to a file, a spool file (as wfr2025v.exe does) or
 * a malloc'ed buffer that Wfr_FreeData releases. Returned strings are BSTRs as .NET's
 * Marshal.FreeBSTR frees them on Linux.
 */
#define _GNU_SOURCE
#include <stdarg.h>
#include <unistd.h>
#include "wfrlist.h"
#include "wfrutf16.h"

/* One line of the listing. A line with a key replaces the earlier line of the same key. */
typedef struct
{
	char *sKey;
	char *sValue;
	char *sLine;
} WFRLINE;

typedef struct
{
	int bServer;
	WFRLINE *pLines;
	int nLines, nPages, nItems;
	int bWindow, bVisible, nX, nY, nWidth, nHeight;
	int nError;
	char *sError;
} WFROBJ;

/* A BSTR of the UTF-8 text: one malloc block whose pointer-sized header ends in the byte length. */
static WCHAR *Bstr(const char *sText)
{
	char *pBlock = malloc(sizeof(void *) + strlen(sText) * 2 + 2);
	WCHAR *sResult = (WCHAR *)(pBlock + sizeof(void *)), *p = sResult;

	while (*sText)
	{
		uint32_t c = (unsigned char)*sText++;
		int nMore = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;

		if (nMore)
			c &= 0x3F >> nMore;
		while (nMore-- && *sText)
			c = (c << 6) | (*sText++ & 0x3F);
		if (c >= 0x10000)
		{
			*p++ = (WCHAR)(0xD800 + ((c - 0x10000) >> 10));
			c = 0xDC00 + (c & 0x3FF);
		}
		*p++ = (WCHAR)c;
	}
	*p = 0;
	*(uint32_t *)(pBlock + sizeof(void *) - 4) = (uint32_t)((p - sResult) * 2);
	return sResult;
}

/* The object of a call, its last error cleared. */
static WFROBJ *Obj(void *hWfrObj)
{
	WFROBJ *o = hWfrObj;

	o->nError = 0;
	return o;
}

static int Fail(WFROBJ *o, int nCode, const char *sMessage, const char *sValue)
{
	free(o->sError);
	if (asprintf(&o->sError, "%s: %s", sMessage, sValue) < 0)
		o->sError = NULL;
	return o->nError = nCode;
}

/* Empties the report: lines, pages and items. */
static int Clear(WFROBJ *o)
{
	while (o->nLines > 0)
	{
		o->nLines--;
		free(o->pLines[o->nLines].sKey);
		free(o->pLines[o->nLines].sValue);
		free(o->pLines[o->nLines].sLine);
	}
	o->nPages = o->nItems = 0;
	return 0;
}

/* The line of the key, or NULL. */
static WFRLINE *Find(WFROBJ *o, const char *sKey)
{
	int i;

	for (i = 0; i < o->nLines; i++)
	{
		if (o->pLines[i].sKey && strcmp(o->pLines[i].sKey, sKey) == 0)
			return &o->pLines[i];
	}
	return NULL;
}

static int Add(WFROBJ *o, const char *sKey, const char *sValue, const char *sFormat, ...)
{
	WFRLINE *pLine = sKey ? Find(o, sKey) : NULL;
	va_list args;

	if (pLine == NULL)
	{
		o->pLines = realloc(o->pLines, (o->nLines + 1) * sizeof(WFRLINE));
		pLine = &o->pLines[o->nLines++];
	}
	else
	{
		free(pLine->sKey);
		free(pLine->sValue);
		free(pLine->sLine);
	}
	pLine->sKey = sKey ? strdup(sKey) : NULL;
	pLine->sValue = strdup(sValue ? sValue : "");
	va_start(args, sFormat);
	if (vasprintf(&pLine->sLine, sFormat, args) < 0)
		pLine->sLine = strdup("");
	va_end(args);
	return 0;
}

/* The key of a named setting, e.g. /v "name", written to sKey. */
static const char *Key(char *sKey, size_t nSize, const char *sSwitch, const WCHAR *sName)
{
	snprintf(sKey, nSize, "%s \"%s\"", sSwitch, u8(sName));
	return sKey;
}

/* Sets the value of a named setting. */
static int Pair(WFROBJ *o, const char *sSwitch, const WCHAR *sName, const WCHAR *sValue)
{
	char sKey[4096];

	Key(sKey, sizeof sKey, sSwitch, sName);
	return Add(o, sKey, u8(sValue), "%s \"%s\"", sKey, u8(sValue));
}

static const char *Value(WFROBJ *o, const char *sKey)
{
	WFRLINE *pLine = Find(o, sKey);

	return pLine ? pLine->sValue : NULL;
}

static int Missing(WFROBJ *o, const WCHAR *sFile)
{
	return access(u8(sFile), F_OK) != 0 ? Fail(o, -2, "File not found", u8(sFile)) : 0;
}

/* The listing of the object's state and of the call's mode and options, malloc'ed. */
static char *List(WFROBJ *o, const char *sCall, int nMode, const WCHAR *sOptions)
{
	char sLine[256];
	char *sList = wfr_cat(NULL, o->bServer ? "/object \"server\"\n" : "/object \"client\"\n");
	int i;

	for (i = 0; i < o->nLines; i++)
		sList = wfr_cat(wfr_cat(sList, o->pLines[i].sLine), "\n");
	if (o->bWindow)
	{
		snprintf(sLine, sizeof sLine, "/window %d %d %d %d %d\n", o->bVisible, o->nX, o->nY, o->nWidth, o->nHeight);
		sList = wfr_cat(sList, sLine);
	}
	snprintf(sLine, sizeof sLine, "%s %d \"", sCall, nMode);
	return wfr_cat(wfr_cat(wfr_cat(sList, sLine), u8(sOptions)), "\"\n");
}

/* Writes the listing to sFile, or, with a printer and no file, to the printer's spool file. */
static int Out(WFROBJ *o, const char *sCall, int nMode, const WCHAR *sOptions, const WCHAR *sFile, const WCHAR *sPrinter)
{
	char *sList = List(o, sCall, nMode, sOptions);
	const char *sPath = (sPrinter == NULL || (sFile && *sFile)) ? u8(sFile) : NULL;
	int nResult = wfr_write(sPath, u8(sPrinter), sList) == 0 ? 0 : Fail(o, -4, "Can not write", sPath ? sPath : u8(sPrinter));

	free(sList);
	return nResult;
}

/* Hands the listing out as a malloc'ed buffer. */
static int Data(WFROBJ *o, const char *sCall, int nMode, const WCHAR *sOptions, void **ppData, int *pnSize)
{
	*ppData = List(o, sCall, nMode, sOptions);
	*pnSize = (int)strlen(*ppData);
	return 0;
}

void *Wfr_CreateClient(void)
{
	return calloc(1, sizeof(WFROBJ));
}

void *Wfr_CreateServer(void)
{
	WFROBJ *o = Wfr_CreateClient();

	o->bServer = 1;
	return o;
}

void *Wfr_CreateObject(void)
{
	return Wfr_CreateClient();
}

int Wfr_DeleteObject(void *hWfrObj)
{
	WFROBJ *o = hWfrObj;

	Clear(o);
	free(o->pLines);
	free(o->sError);
	free(o);
	return 0;
}

int Wfr_Open(void *hWfrObj, const WCHAR *sFile, const WCHAR *sUser, const WCHAR *sPasswd)
{
	WFROBJ *o = Obj(hWfrObj);

	if (Missing(o, sFile))
		return o->nError;
	Clear(o);
	return Add(o, "/f", NULL, "/f \"%s\" \"%s\"", u8(sFile), u8(sUser));
}

int Wfr_Create(void *hWfrObj)
{
	return Clear(Obj(hWfrObj));
}

int Wfr_AddReport(void *hWfrObj)
{
	return Add(Obj(hWfrObj), NULL, NULL, "/add");
}

int Wfr_Close(void *hWfrObj)
{
	return Clear(Obj(hWfrObj));
}

int Wfr_GetPageCount(void *hWfrObj)
{
	return Obj(hWfrObj)->nPages;
}

int Wfr_AddPage(void *hWfrObj, int nWidth, int nHeight, const WCHAR *sOrient, int nMarginLeft, int nMarginTop, int nMarginRight, int nMarginBottom)
{
	WFROBJ *o = Obj(hWfrObj);

	o->nPages++;
	return Add(o, NULL, NULL, "/page %d %d \"%s\" %d %d %d %d", nWidth, nHeight, u8(sOrient), nMarginLeft, nMarginTop, nMarginRight, nMarginBottom);
}

int Wfr_AddStyle(void *hWfrObj, const WCHAR *sStyleName, const WCHAR *sProperty)
{
	return Pair(Obj(hWfrObj), "/style", sStyleName, sProperty);
}

/* Returns the new item's number, counted from 0; nBaseItemNo is an earlier item's or -1. */
int Wfr_AddItem(void *hWfrObj, const WCHAR *sItemType, int nBaseItemNo, int nX1, int nY1, int nX2, int nY2, const WCHAR *sStyleName, const WCHAR *sProperty, const WCHAR *sValue)
{
	WFROBJ *o = Obj(hWfrObj);
	char sBase[16];

	if (nBaseItemNo >= o->nItems)
	{
		snprintf(sBase, sizeof sBase, "%d", nBaseItemNo);
		return Fail(o, -3, "No such item", sBase);
	}
	Add(o, NULL, NULL, "/item %d \"%s\" %d %d %d %d %d \"%s\" \"%s\" \"%s\"", o->nItems, u8(sItemType), nBaseItemNo, nX1, nY1, nX2, nY2, u8(sStyleName), u8(sProperty), u8(sValue));
	return o->nItems++;
}

int Wfr_LoadTemplate(void *hWfrObj, const WCHAR *sFileName)
{
	WFROBJ *o = Obj(hWfrObj);

	return Missing(o, sFileName) ? o->nError : Add(o, NULL, NULL, "/template \"%s\"", u8(sFileName));
}

int Wfr_SetTitle(void *hWfrObj, const WCHAR *sTitle)
{
	return Add(Obj(hWfrObj), "/t", u8(sTitle), "/t \"%s\"", u8(sTitle));
}

WCHAR *Wfr_GetTitle(void *hWfrObj)
{
	const char *sTitle = Value(Obj(hWfrObj), "/t");

	return Bstr(sTitle ? sTitle : "");
}

int Wfr_SetReportTitle(void *hWfrObj, const WCHAR *sTitle)
{
	return Add(Obj(hWfrObj), "/rt", NULL, "/rt \"%s\"", u8(sTitle));
}

int Wfr_SetOption(void *hWfrObj, const WCHAR *sName, const WCHAR *sValue)
{
	return Pair(Obj(hWfrObj), "/o", sName, sValue);
}

int Wfr_SetPrintOption(void *hWfrObj, const WCHAR *sName, const WCHAR *sValue)
{
	return Pair(Obj(hWfrObj), "/po", sName, sValue);
}

int Wfr_Import(void *hWfrObj, const WCHAR *sName, int nType, const WCHAR *sInfo1, const WCHAR *sInfo2, const WCHAR *sOption, const WCHAR *sImageFolder, const WCHAR *sWhere, const WCHAR *sOrder)
{
	return Add(Obj(hWfrObj), NULL, NULL, "/d \"%s\" %d \"%s\" \"%s\" \"%s\" \"%s\" \"%s\" \"%s\"", u8(sName), nType, u8(sInfo1), u8(sInfo2), u8(sOption), u8(sImageFolder), u8(sWhere), u8(sOrder));
}

int Wfr_SetVariable(void *hWfrObj, const WCHAR *sName, const WCHAR *sValue)
{
	return Pair(Obj(hWfrObj), "/v", sName, sValue);
}

WCHAR *Wfr_GetVariable(void *hWfrObj, const WCHAR *sName)
{
	char sKey[4096];
	const char *sValue = Value(Obj(hWfrObj), Key(sKey, sizeof sKey, "/v", sName));

	return sValue ? Bstr(sValue) : NULL;
}

/* Writes the variable's value to sSaveFile. */
int Wfr_GetVariableM(void *hWfrObj, const WCHAR *sName, const WCHAR *sSaveFile)
{
	WFROBJ *o = Obj(hWfrObj);
	char sKey[4096];
	const char *sValue = Value(o, Key(sKey, sizeof sKey, "/v", sName));

	if (sValue == NULL)
		return Fail(o, -5, "No such variable", u8(sName));
	return wfr_write(u8(sSaveFile), NULL, sValue) == 0 ? 0 : Fail(o, -4, "Can not write", u8(sSaveFile));
}

int Wfr_Save(void *hWfrObj, int nType, const WCHAR *sFile)
{
	return Out(Obj(hWfrObj), "Save", nType, NULL, sFile, NULL);
}

int Wfr_PrintOut(void *hWfrObj, void *hParentWnd, int nMode, const WCHAR *sPrinterName, const WCHAR *sOptions, int nCurrentPageNo)
{
	return Out(Obj(hWfrObj), "PrintOut", nMode, sOptions, NULL, sPrinterName);
}

int Wfr_FileOut(void *hWfrObj, void *hParentWnd, int nMode, const WCHAR *sPrinterName, const WCHAR *sFile, const WCHAR *sOptions, int nCurrentPageNo)
{
	return Out(Obj(hWfrObj), "FileOut", nMode, sOptions, sFile, sPrinterName);
}

int Wfr_PdfOut(void *hWfrObj, const WCHAR *sFile, const WCHAR *sOptions)
{
	return Out(Obj(hWfrObj), "PdfOut", 0, sOptions, sFile, NULL);
}

int Wfr_GetPdfImage(void *hWfrObj, const WCHAR *sOptions, void **ppData, int *pnSize)
{
	return Data(Obj(hWfrObj), "GetPdfImage", 0, sOptions, ppData, pnSize);
}

int Wfr_GetWfrImage(void *hWfrObj, int nType, void **ppData, int *pnSize)
{
	return Data(Obj(hWfrObj), "GetWfrImage", nType, NULL, ppData, pnSize);
}

int Wfr_GetImage(void *hWfrObj, int nMode, const WCHAR *sOptions, void **ppData, int *pnSize)
{
	return Data(Obj(hWfrObj), "GetImage", nMode, sOptions, ppData, pnSize);
}

int Wfr_FreeData(void *hWfrObj, void **ppData)
{
	free(*ppData);
	*ppData = NULL;
	return 0;
}

/* The viewer window draws nothing: it is a place and a visibility in the listing. */
int Wfr_MoveWindow(void *hWfrObj, int nX, int nY, int nWidth, int nHeight)
{
	WFROBJ *o = Obj(hWfrObj);

	o->nX = nX;
	o->nY = nY;
	o->nWidth = nWidth;
	o->nHeight = nHeight;
	return 0;
}

void *Wfr_CreateWindow(void *hWfrObj, void *hWndParent, int nX, int nY, int nWidth, int nHeight)
{
	WFROBJ *o = Obj(hWfrObj);

	o->bWindow = o->bVisible = 1;
	Wfr_MoveWindow(o, nX, nY, nWidth, nHeight);
	return o;
}

int Wfr_ShowWindow(void *hWfrObj, int dwShowWindow)
{
	Obj(hWfrObj)->bVisible = dwShowWindow != 0;
	return 0;
}

int Wfr_IsVisible(void *hWfrObj)
{
	return Obj(hWfrObj)->bVisible;
}

int Wfr_DoModal(void *hWfr, void *hParentWnd, int nCmdShow, const WCHAR *sCaption, int nX, int nY, int nWidth, int nHeight)
{
	Obj(hWfr);
	return 0;
}

int Wfr_GetErrorCode(void *hWfrObj)
{
	return ((WFROBJ *)hWfrObj)->nError;
}

WCHAR *Wfr_GetErrorMessage(void *hWfrObj)
{
	WFROBJ *o = hWfrObj;

	return (o->nError != 0 && o->sError) ? Bstr(o->sError) : NULL;
}
