/* Stand-in for Windows' kernel32.dll on Linux: GetSystemDefaultUILanguage, the Windows language id
   of the POSIX locale in LANG (unset, C or POSIX: en_US). Loaded with LD_PRELOAD, since Mono maps
   kernel32.dll onto its own process. */
#include <stdlib.h>
#include <string.h>

static const struct
{
	const char *locale;
	unsigned short id;
} languages[] =
{
	{ "en_US", 1033 },
	{ "en_GB", 2057 },
	{ "ru_RU", 1049 },
	{ "ru_MD", 2073 },
	{ "de_DE", 1031 },
};

unsigned short GetSystemDefaultUILanguage(void)
{
	const char *lang = getenv("LANG");
	size_t i;

	if (lang == NULL || *lang == '\0' || strcmp(lang, "C") == 0 || strncmp(lang, "C.", 2) == 0 || strcmp(lang, "POSIX") == 0)
		return 1033;
	for (i = 0; i < sizeof languages / sizeof languages[0]; i++)
		if (strncmp(lang, languages[i].locale, 5) == 0)
			return languages[i].id;
	return 0;
}
