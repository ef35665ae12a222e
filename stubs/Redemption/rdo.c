/* Stand-in for Redemption's native DLL and for the three kernel32 calls of RedemptionLoader, on
   Linux under Mono. OutlookToXML.csproj builds it as Cal4DesktopRDOx.dll beside the program, and
   OutlookToXML.exe.config maps kernel32's LoadLibraryW, GetProcAddress and FreeLibrary to it.
   DllGetClassObject hands out one class factory; its CreateInstance makes the managed stand-in
   session (Redemption.RDOSession.CreateInstance) through Mono's embedding API. */
#include <dlfcn.h>
#include <stdint.h>
#include <string.h>

void *mono_domain_get(void);
void *mono_domain_assembly_open(void *domain, const char *name);
void *mono_assembly_get_image(void *assembly);
void *mono_class_from_name(void *image, const char *name_space, const char *name);
void *mono_class_get_method_from_name(void *klass, const char *name, int param_count);
void *mono_runtime_invoke(void *method, void *obj, void **params, void **exc);
void *mono_object_unbox(void *obj);

/* The UTF-16 path as UTF-8, with '\' as '/'; RTLD_NODELETE keeps the class factory valid after FreeLibrary. */
void *LoadLibraryW(const uint16_t *path)
{
    char utf8[4096], *p = utf8;
    for (; *path && p < utf8 + sizeof utf8 - 5; path++) {
        uint32_t c = *path == '\\' ? '/' : *path;
        if (c >> 10 == 0x36 && path[1] >> 10 == 0x37)
            c = 0x10000 + ((c & 0x3FF) << 10) + (*++path & 0x3FF);
        int n = c < 0x80 ? 0 : c < 0x800 ? 1 : c < 0x10000 ? 2 : 3;
        *p++ = n ? 0xFF00 >> (n + 1) | c >> 6 * n : c;
        while (n--) *p++ = 0x80 | (c >> 6 * n & 0x3F);
    }
    *p = 0;
    return dlopen(utf8, RTLD_NOW | RTLD_NODELETE);
}

void *GetProcAddress(void *module, const char *name) { return dlsym(module, name); }

int FreeLibrary(void *module) { return dlclose(module) == 0; }

typedef struct Factory { void **vtable; } Factory;

/* IUnknown {00000000-0000-0000-C000-000000000046} and IClassFactory {00000001-...} alone. */
static int QueryInterface(Factory *self, const uint8_t *iid, void **ppv)
{
    *ppv = iid[0] <= 1 && !memcmp(iid + 1, "\0\0\0\0\0\0\0\xC0\0\0\0\0\0\0\x46", 15) ? self : NULL;
    return *ppv ? 0 : (int)0x80004002; /* E_NOINTERFACE */
}

static uint32_t AddRef(Factory *self) { return 1; }

static uint32_t Release(Factory *self) { return 1; }

static int CreateInstance(Factory *self, void *outer, const void *iid, void **ppv)
{
    void *image = mono_assembly_get_image(mono_domain_assembly_open(mono_domain_get(), "Redemption"));
    void *method = mono_class_get_method_from_name(mono_class_from_name(image, "Redemption", "RDOSession"), "CreateInstance", 0);
    *ppv = *(void **)mono_object_unbox(mono_runtime_invoke(method, NULL, NULL, NULL));
    return 0;
}

static int LockServer(Factory *self, int lock) { return 0; }

static void *vtable[] = { QueryInterface, AddRef, Release, CreateInstance, LockServer };
static Factory factory = { vtable };

int DllGetClassObject(const void *clsid, const void *iid, void **ppv)
{
    *ppv = &factory;
    return 0;
}

int DllCanUnloadNow(void) { return 0; }
