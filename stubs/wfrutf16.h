/*
 * Shared by the stand-ins that take Windows' UTF-16 strings (wfr2025c.dll and kernel32): their
 * conversion to the UTF-8 that Linux calls take. See README.md.
 */
#include <stdint.h>
#include <stdlib.h>

typedef uint16_t WCHAR;

/* UTF-16 to UTF-8 (NULL gives ""), in a ring of this thread's buffers that stay valid for 16 calls. */
static const char *u8(const WCHAR *sText)
{
	static __thread char *s_aRing[16];
	static __thread int s_nRing;
	size_t nLength = 0;
	char *sResult, *p;

	while (sText && sText[nLength])
		nLength++;
	sResult = p = malloc(nLength * 3 + 1);
	free(s_aRing[s_nRing]);
	s_aRing[s_nRing] = sResult;
	s_nRing = (s_nRing + 1) % 16;
	for (; sText && *sText; sText++)
	{
		uint32_t c = *sText;
		int nMore;

		if (c >= 0xD800 && c < 0xDC00 && sText[1] >= 0xDC00 && sText[1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (*++sText - 0xDC00);
		nMore = c < 0x80 ? 0 : c < 0x800 ? 1 : c < 0x10000 ? 2 : 3;
		*p++ = (char)(nMore ? (((0xFF80 >> nMore) & 0xFF) | (c >> (6 * nMore))) : c);
		while (nMore--)
			*p++ = (char)(0x80 | ((c >> (6 * nMore)) & 0x3F));
	}
	*p = 0;
	return sResult;
}
