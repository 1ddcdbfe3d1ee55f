/* Stand-in for Windows' shlwapi.dll on Linux: IsOS, ordinal #437, the only call the checker makes.
   Mono looks an ordinal up as the symbol "#437". OS_ANYSERVER=1 in the environment makes this a server. */
#include <stdlib.h>
#include <string.h>

#define OS_ANYSERVER 29

int IsOS(int os) __asm__("\"#437\"");

int IsOS(int os)
{
	const char *server = getenv("OS_ANYSERVER");
	return os == OS_ANYSERVER && server != NULL && strcmp(server, "1") == 0;
}
