/* Stand-in for Windows' kernel32: LoadLibrary, the one call the plugin makes, opens the library
   with dlopen so that later imports by its soname bind to it. */
#include <dlfcn.h>

void *LoadLibrary(const char *path)
{
    return dlopen(path, RTLD_NOW | RTLD_GLOBAL);
}
