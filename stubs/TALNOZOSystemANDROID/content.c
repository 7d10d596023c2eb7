/* Stand-in for the native library TALNOZOSystemANDROID (the game's engine plugin, which Unity does not
   run here): content the game's server would send, read from JSON files in the content folder, and the
   JSON handles over it. A handle is a cJSON node; loads are polled objects that answer "loading" once. */
#define _GNU_SOURCE
#include <dirent.h>
#include <dlfcn.h>
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "native.h"

/* Marks nodes of buffers built by the game (talnozoContentBegin): reading a missing child there adds it. */
#define WRITABLE 0x4000

char *dupstr(const char *s)
{
    return s ? strdup(s) : NULL;
}

cJSON *read_json(const char *path)
{
    FILE *f = fopen(path, "rb");
    if (!f)
        return NULL;
    fseek(f, 0, SEEK_END);
    long n = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *buf = malloc(n + 1);
    size_t got = fread(buf, 1, n, f);
    buf[got] = 0;
    fclose(f);
    cJSON *j = cJSON_Parse(buf);
    free(buf);
    return j;
}

int write_json(const char *path, const cJSON *j)
{
    char tmp[PATH_MAX + 8];
    snprintf(tmp, sizeof tmp, "%s.tmp", path);
    char *text = cJSON_PrintUnformatted(j);
    FILE *f = fopen(tmp, "wb");
    int ok = f && fputs(text, f) >= 0;
    if (f && fclose(f))
        ok = 0;
    free(text);
    if (!ok || rename(tmp, path))
    {
        nlog("cannot write %s", path);
        return 0;
    }
    return 1;
}

/* PUZZLES_CONTENT, else the folder content/ beside this library. */
const char *content_dir(void)
{
    static char dir[PATH_MAX];
    const char *env = getenv("PUZZLES_CONTENT");
    if (env && *env)
        return env;
    if (!*dir)
    {
        Dl_info info;
        const char *slash;
        if (dladdr((void *)content_dir, &info) && info.dli_fname && (slash = strrchr(info.dli_fname, '/')))
            snprintf(dir, sizeof dir, "%.*s/content", (int)(slash - info.dli_fname), info.dli_fname);
        else
            strcpy(dir, "content");
    }
    return dir;
}

static cJSON *find(cJSON *j, const char *key, int ival, const char *sval, const char *need)
{
    if (cJSON_IsObject(j))
    {
        cJSON *k = cJSON_GetObjectItemCaseSensitive(j, key);
        if (k && (sval ? cJSON_IsString(k) && !strcmp(k->valuestring, sval) : cJSON_IsNumber(k) && k->valueint == ival)
            && (!need || cJSON_GetObjectItemCaseSensitive(j, need)))
            return j;
    }
    for (cJSON *c = j ? j->child : NULL; c; c = c->next)
    {
        cJSON *r = find(c, key, ival, sval, need);
        if (r)
            return r;
    }
    return NULL;
}

static int by_name(const struct dirent **a, const struct dirent **b)
{
    return strcmp((*a)->d_name, (*b)->d_name);
}

cJSON *content_find(const char *key, int ival, const char *sval, const char *need)
{
    struct dirent **names;
    int n = scandir(content_dir(), &names, NULL, by_name);
    cJSON *res = NULL;
    for (int i = 0; i < n; i++)
    {
        size_t len = strlen(names[i]->d_name);
        if (!res && len > 5 && !strcmp(names[i]->d_name + len - 5, ".json"))
        {
            char path[PATH_MAX + 256];
            snprintf(path, sizeof path, "%s/%s", content_dir(), names[i]->d_name);
            cJSON *doc = read_json(path);
            cJSON *hit = find(doc, key, ival, sval, need);
            if (hit)
                res = cJSON_Duplicate(hit, 1);
            cJSON_Delete(doc);
        }
        free(names[i]);
    }
    if (n >= 0)
        free(names);
    return res;
}

/* ---- loads: one object per file (and next-pictures filter), kept with its parsed content ---- */

typedef struct Load
{
    struct Load *next;
    char *file;
    int spicture;
    int polled;
    int stamp;
    cJSON *json;
} Load;

static Load *s_loads;
static int s_stamps;

static Load *load_of(const char *name, int spicture)
{
    char path[PATH_MAX + 256];
    snprintf(path, sizeof path, "%s/%s", content_dir(), name);
    Load *l;
    for (l = s_loads; l; l = l->next)
        if (l->spicture == spicture && !strcmp(l->file, path))
            break;
    if (!l)
    {
        l = calloc(1, sizeof *l);
        l->file = strdup(path);
        l->spicture = spicture;
        l->next = s_loads;
        s_loads = l;
    }
    l->polled = 0;
    return l;
}

/* Parsed once; a missing or broken file stays NULL ("failed") and is tried again on the next request. */
static cJSON *load_json(Load *l)
{
    if (!l->json && (l->json = read_json(l->file)))
    {
        l->stamp = ++s_stamps;
        cJSON *pics = cJSON_GetObjectItemCaseSensitive(l->json, "pictures");
        for (cJSON *p = pics ? pics->child : NULL, *nx; p && l->spicture; p = nx)
        {
            nx = p->next;
            if (cJSON_GetNumberValue(cJSON_GetObjectItemCaseSensitive(p, "picture_id")) == l->spicture)
                cJSON_Delete(cJSON_DetachItemViaPointer(pics, p));
        }
    }
    return l->json;
}

static void *load_named(const char *fmt, int id)
{
    char name[64];
    snprintf(name, sizeof name, fmt, id);
    return load_of(name, 0);
}

EXPORT void *talnozoContentLoadMain(void) { return load_named("main.json", 0); }
EXPORT void *talnozoContentLoadCategory(int id) { return load_named("category_%d.json", id); }
EXPORT void *talnozoContentLoadCollection(int id) { return load_named("collection_%d.json", id); }
EXPORT void *talnozoContentLoadDaily(int yyyymm) { return load_named("daily_%d.json", yyyymm); }

/* The recommendations of next_pictures.json, less the picture just played. */
EXPORT void *talnozoContentLoadNextPictures(int spicture_id, const char *source_type, int source_id)
{
    (void)source_type;
    (void)source_id;
    return load_of("next_pictures.json", spicture_id);
}

EXPORT int talnozoContentState(void *lo, void **content, int *stamp)
{
    Load *l = lo;
    if (!l)
        return 0;
    if (!l->polled)
    {
        l->polled = 1;
        return 0;
    }
    *content = load_json(l);
    *stamp = l->stamp;
    return 1;
}

/* A value of config.json by path, e.g. "/hints_start". */
EXPORT void *talnozoContentConfig(const char *path)
{
    cJSON *j = load_json(load_of("config.json", 0));
    char key[256];
    while (j && path && *path)
    {
        while (*path == '/')
            path++;
        size_t n = strcspn(path, "/");
        if (!n)
            break;
        snprintf(key, sizeof key, "%.*s", (int)n, path);
        j = cJSON_IsArray(j) ? cJSON_GetArrayItem(j, atoi(key)) : cJSON_GetObjectItemCaseSensitive(j, key);
        path += n;
    }
    return j;
}

/* ---- reading ---- */

EXPORT int talnozoContentIsNull(cJSON *c) { return !c || cJSON_IsNull(c); }
EXPORT int talnozoContentIsObject(cJSON *c) { return cJSON_IsObject(c); }
EXPORT int talnozoContentIsArray(cJSON *c) { return cJSON_IsArray(c); }
EXPORT int talnozoContentIsString(cJSON *c) { return cJSON_IsString(c); }

EXPORT int talnozoContentCount(cJSON *c)
{
    return cJSON_IsArray(c) || cJSON_IsObject(c) ? cJSON_GetArraySize(c) : 0;
}

EXPORT cJSON *talnozoContentChildIndex(cJSON *c, int index)
{
    return cJSON_IsArray(c) || cJSON_IsObject(c) ? cJSON_GetArrayItem(c, index) : NULL;
}

static void mark(cJSON *c)
{
    for (; c; c = c->next)
    {
        c->type |= WRITABLE;
        mark(c->child);
    }
}

/* Turns the node into an empty one of the given type, keeping its key, its place and its flags. */
static void reset(cJSON *c, int type)
{
    cJSON_Delete(c->child);
    if (cJSON_IsString(c))
        free(c->valuestring);
    c->child = NULL;
    c->valuestring = NULL;
    c->valueint = 0;
    c->valuedouble = 0;
    c->type = type | (c->type & (WRITABLE | cJSON_StringIsConst));
}

static cJSON *new_child(void)
{
    cJSON *n = cJSON_CreateNull();
    n->type |= WRITABLE;
    return n;
}

EXPORT cJSON *talnozoContentChildName(cJSON *c, const char *name)
{
    if (!c || !name)
        return NULL;
    cJSON *r = cJSON_IsObject(c) ? cJSON_GetObjectItemCaseSensitive(c, name) : NULL;
    if (r || !(c->type & WRITABLE))
        return r;
    if (cJSON_IsNull(c))
        reset(c, cJSON_Object);
    if (!cJSON_IsObject(c))
        return NULL;
    r = new_child();
    cJSON_AddItemToObject(c, name, r);
    return r;
}

EXPORT char *talnozoContentString(cJSON *c)
{
    return cJSON_IsString(c) ? strdup(c->valuestring) : NULL;
}

EXPORT double talnozoContentDouble(cJSON *c)
{
    if (cJSON_IsNumber(c))
        return c->valuedouble;
    if (cJSON_IsString(c))
        return atof(c->valuestring);
    return cJSON_IsTrue(c) ? 1 : 0;
}

EXPORT int talnozoContentInt(cJSON *c)
{
    if (cJSON_IsNumber(c))
        return c->valueint;
    if (cJSON_IsString(c))
        return atoi(c->valuestring);
    return cJSON_IsTrue(c) ? 1 : 0;
}

EXPORT char *talnozoContentCreate(cJSON *c)
{
    return c ? cJSON_PrintUnformatted(c) : NULL;
}

/* ---- building ---- */

EXPORT cJSON *talnozoContentBegin(const char *sj)
{
    cJSON *j = sj ? cJSON_Parse(sj) : NULL;
    if (!j)
        j = cJSON_CreateNull();
    j->type |= WRITABLE;
    mark(j->child);
    return j;
}

EXPORT void talnozoContentEnd(cJSON *c)
{
    cJSON_Delete(c);
}

EXPORT void talnozoContentCopy(cJSON *to, cJSON *from)
{
    if (!to || to == from)
        return;
    cJSON *d = from ? cJSON_Duplicate(from, 1) : cJSON_CreateNull();
    reset(to, d->type & 0xFF);
    to->child = d->child;
    to->valuestring = d->valuestring;
    to->valueint = d->valueint;
    to->valuedouble = d->valuedouble;
    d->child = NULL;
    d->valuestring = NULL;
    d->type = cJSON_NULL;
    cJSON_Delete(d);
    mark(to->child);
}

EXPORT void talnozoContentSetString(cJSON *c, const char *value)
{
    if (!c)
        return;
    reset(c, value ? cJSON_String : cJSON_NULL);
    c->valuestring = dupstr(value);
}

EXPORT void talnozoContentSetDouble(cJSON *c, double value)
{
    if (!c)
        return;
    reset(c, cJSON_Number);
    cJSON_SetNumberValue(c, value);
}

EXPORT void talnozoContentSetInt(cJSON *c, int value)
{
    talnozoContentSetDouble(c, value);
}

EXPORT cJSON *talnozoContentChildAdd(cJSON *c)
{
    if (!c)
        return NULL;
    if (cJSON_IsNull(c))
        reset(c, cJSON_Array);
    if (!cJSON_IsArray(c))
        return NULL;
    cJSON *r = new_child();
    cJSON_AddItemToArray(c, r);
    return r;
}
