/*
 * Stand-in for the report engine program wfr2025v.exe (see README.md). It renders nothing: it
 * writes a listing of the arguments it was given, one line a switch with its values, to the
 * output file of /pdf, /pf or /sN, or to the spool file of the printer of /p or /pN. Errors go
 * to the /rf file with a nonzero exit code.
 */
#include <ctype.h>
#include <unistd.h>
#include "wfrlist.h"

static const char *s_aSwitch[] = { "/f", "/user", "/passwd", "/add", "/t", "/o", "/po", "/v", "/d",
	"/p", "/p1", "/p2", "/p8", "/p9", "/po+", "/pf", "/pdf", "/pdf_option", "/rf", "/2025S", NULL };

/* 1 for a switch that WfrCommand writes, else 0: any other token is a value, whatever its shape. */
static int IsSwitch(const char *sToken)
{
	int i;

	if (sToken[0] == '/' && sToken[1] == 's' && isdigit((unsigned char)sToken[2]) && sToken[3] == 0)
	{
		return 1;
	}
	for (i = 0; s_aSwitch[i] != NULL; i++)
	{
		if (strcmp(sToken, s_aSwitch[i]) == 0)
		{
			return 1;
		}
	}
	return 0;
}

/* Writes the one-line message to the /rf file and returns the exit code. */
static int Fail(const char *sErrorFile, int nCode, const char *sMessage, const char *sValue)
{
	char sText[4096];

	snprintf(sText, sizeof sText, "%s: %s\n", sMessage, sValue);
	wfr_write(sErrorFile, NULL, sText);
	return nCode;
}

int main(int argc, char **argv)
{
	char *sList = NULL;
	const char *sSwitch = "", *sFile = NULL, *sOutput = NULL, *sPrinter = NULL;
	int i, nValue = 0;

	if (argc < 4 || strcmp(argv[1], "/2025S") != 0 || strcmp(argv[argc - 2], "/rf") != 0)
	{
		fputs("usage: wfr2025v.exe /2025S [switch [value]...]... /rf errorfile\n", stderr);
		return 1;
	}
	for (i = 1; i < argc - 2; i++)
	{
		if (IsSwitch(argv[i]))
		{
			sList = wfr_cat(wfr_cat(sList, i > 1 ? "\n" : ""), argv[i]);
			sSwitch = argv[i];
			nValue = 0;
			continue;
		}
		sList = wfr_cat(wfr_cat(wfr_cat(sList, " \""), argv[i]), "\"");
		/* The first value of a switch names its file or printer. */
		if (nValue++ == 0)
		{
			if (strcmp(sSwitch, "/f") == 0)
				sFile = argv[i];
			else if (strcmp(sSwitch, "/pdf") == 0 || strcmp(sSwitch, "/pf") == 0 || (sSwitch[1] == 's' && sSwitch[2] != 0))
				sOutput = argv[i];
			else if (sSwitch[1] == 'p' && (sSwitch[2] == 0 || isdigit((unsigned char)sSwitch[2])))
				sPrinter = argv[i];
		}
	}
	sList = wfr_cat(sList, "\n");
	if (sFile != NULL && access(sFile, F_OK) != 0)
	{
		return Fail(argv[argc - 1], 2, "File not found", sFile);
	}
	if ((sOutput != NULL || sPrinter != NULL) && wfr_write(sOutput, sPrinter, sList) != 0)
	{
		return Fail(argv[argc - 1], 3, "Can not write", sOutput ? sOutput : sPrinter);
	}
	return 0;
}
