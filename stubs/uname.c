/* Stand-in for the Windows version: an LD_PRELOAD library whose uname() calls the real one and
   reports the value of WINDOWS_VERSION (such as 10.0, 6.1 or 5.1) as the release, so that Mono's
   Environment.OSVersion is that version. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdlib.h>
#include <string.h>
#include <sys/utsname.h>

int uname(struct utsname *name)
{
    int (*real_uname)(struct utsname *) = (int (*)(struct utsname *))dlsym(RTLD_NEXT, "uname");
    int result = real_uname(name);
    const char *version = getenv("WINDOWS_VERSION");
    if (result == 0 && version != NULL)
    {
        strncpy(name->release, version, sizeof(name->release) - 1);
        name->release[sizeof(name->release) - 1] = '\0';
    }
    return result;
}
