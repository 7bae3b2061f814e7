/*
 * Shared by the report engine stand-ins (wfr2025v.exe and wfr2025c.dll): the text listing that
 * takes the place of a rendered output, and where it is written. See README.md.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* Appends sText to the malloc'ed listing sList and returns the listing. */
static char *wfr_cat(char *sList, const char *sText)
{
	size_t nLength = sList ? strlen(sList) : 0;

	sList = realloc(sList, nLength + strlen(sText) + 1);
	strcpy(sList + nLength, sText);
	return sList;
}

/* Writes the listing to sFile, or with sFile NULL appends it to the spool file of sPrinter
   (<printer>.prn, default.prn for an empty name) in $WFR_SPOOL or the current folder.
   Returns 0, or -1 when the file cannot be written. */
static int wfr_write(const char *sFile, const char *sPrinter, const char *sList)
{
	char sPath[4096];
	const char *sDir = getenv("WFR_SPOOL");
	FILE *fp;

	if (sFile == NULL)
	{
		snprintf(sPath, sizeof sPath, "%s/%s.prn", (sDir && *sDir) ? sDir : ".", *sPrinter ? sPrinter : "default");
	}
	fp = fopen(sFile ? sFile : sPath, sFile ? "w" : "a");
	if (fp == NULL)
	{
		return -1;
	}
	fputs(sList ? sList : "", fp);
	return fclose(fp) == 0 ? 0 : -1;
}
