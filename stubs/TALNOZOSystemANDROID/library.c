/* Stand-in for the native library TALNOZOSystemANDROID (the game's engine plugin, which Unity does not
   run here): what the device keeps in the data folder - settings, links and purchases (settings.json),
   the pictures, collections and saved games (library.json). The data folder is PUZZLES_DATA, else
   ./data; it is looked up on each call, so a new folder starts from its own files. */
#include <errno.h>
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include "native.h"

enum { ST_NONE = 1, ST_DOWNLOADED, ST_ACTIVE, ST_FAILS };   /* enPictureState */
enum { TY_PICTURE = 1, TY_DAILY = 5, TY_INAPP = 6 };         /* enPictureType */
#define SINGLES (-11)                                        /* collection_id of pictures got one by one */

static char s_dir[PATH_MAX];
static cJSON *S, *L;

static cJSON *load_doc(const char *name)
{
    char path[PATH_MAX + 32];
    snprintf(path, sizeof path, "%s/%s", s_dir, name);
    cJSON *j = read_json(path);
    if (!cJSON_IsObject(j))
    {
        cJSON_Delete(j);
        j = cJSON_CreateObject();
    }
    return j;
}

static void sync_dir(void)
{
    const char *env = getenv("PUZZLES_DATA");
    const char *d = env && *env ? env : "./data";
    struct stat st;
    if (!strcmp(d, s_dir) && !stat(d, &st))
        return;
    snprintf(s_dir, sizeof s_dir, "%s", d);
    for (char *p = s_dir + 1; ; p++)
        if (!*p || *p == '/')
        {
            char c = *p;
            *p = 0;
            if (mkdir(s_dir, 0755) && errno != EEXIST)
                nlog("cannot create %s", s_dir);
            *p = c;
            if (!c)
                break;
        }
    cJSON_Delete(S);
    cJSON_Delete(L);
    S = load_doc("settings.json");
    L = load_doc("library.json");
}

static void save_doc(cJSON *doc)
{
    char path[PATH_MAX + 32];
    snprintf(path, sizeof path, "%s/%s", s_dir, doc == S ? "settings.json" : "library.json");
    write_json(path, doc);
}

static cJSON *child(cJSON *o, const char *k, int array)
{
    cJSON *c = cJSON_GetObjectItemCaseSensitive(o, k);
    if (!c)
        cJSON_AddItemToObject(o, k, c = array ? cJSON_CreateArray() : cJSON_CreateObject());
    return c;
}

static void put(cJSON *o, const char *k, cJSON *v)
{
    if (cJSON_GetObjectItemCaseSensitive(o, k))
        cJSON_ReplaceItemInObjectCaseSensitive(o, k, v);
    else
        cJSON_AddItemToObject(o, k, v);
}

static double getd(const cJSON *o, const char *k)
{
    double v = cJSON_GetNumberValue(cJSON_GetObjectItemCaseSensitive(o, k));
    return v == v ? v : 0;
}

static int geti(const cJSON *o, const char *k)
{
    return (int)getd(o, k);
}

static const char *gets_(const cJSON *o, const char *k)
{
    const char *s = cJSON_GetStringValue(cJSON_GetObjectItemCaseSensitive(o, k));
    return s ? s : "";
}

static void seti(cJSON *o, const char *k, double v)
{
    put(o, k, cJSON_CreateNumber(v));
}

static int next_id(void)
{
    int id = geti(L, "seq") + 1;
    seti(L, "seq", id);
    return id;
}

static cJSON *by(const char *list, const char *k, int v)
{
    cJSON *e;
    cJSON_ArrayForEach(e, child(L, list, 1))
        if (geti(e, k) == v)
            return e;
    return NULL;
}

static void drop(const char *list, const char *k, int v)
{
    cJSON *a = child(L, list, 1);
    for (cJSON *e = a->child, *nx; e; e = nx)
    {
        nx = e->next;
        if (geti(e, k) == v)
            cJSON_Delete(cJSON_DetachItemViaPointer(a, e));
    }
}

static void drop_picture(cJSON *p)
{
    drop("saves", "pic", geti(p, "id"));
    cJSON_Delete(cJSON_DetachItemViaPointer(child(L, "pictures", 1), p));
}

/* ---- settings, links, purchases ---- */

static cJSON *setting(const char *section, const char *name)
{
    sync_dir();
    return name ? cJSON_GetObjectItemCaseSensitive(child(S, section, 0), name) : NULL;
}

static void set_setting(const char *section, const char *name, cJSON *v)
{
    sync_dir();
    if (!name)
    {
        cJSON_Delete(v);
        return;
    }
    cJSON *o = child(S, section, 0);
    if (v)
        put(o, name, v);
    else
        cJSON_DeleteItemFromObjectCaseSensitive(o, name);
    save_doc(S);
}

EXPORT int talnozoSettingsGetBool(const char *name, int def)
{
    cJSON *v = setting("settings", name);
    return cJSON_IsBool(v) ? cJSON_IsTrue(v) : def;
}

EXPORT void talnozoSettingsSetBool(const char *name, int value)
{
    set_setting("settings", name, cJSON_CreateBool(value));
}

EXPORT unsigned talnozoSettingsGetInt(const char *name, unsigned def)
{
    cJSON *v = setting("settings", name);
    return cJSON_IsNumber(v) ? (unsigned)(long long)v->valuedouble : def;
}

EXPORT void talnozoSettingsSetInt(const char *name, unsigned value)
{
    set_setting("settings", name, cJSON_CreateNumber(value));
}

EXPORT char *talnozoSettingsGetString(const char *name, const char *def)
{
    cJSON *v = setting("settings", name);
    return dupstr(cJSON_IsString(v) ? v->valuestring : def);
}

EXPORT void talnozoSettingsSetString(const char *name, const char *value)
{
    set_setting("settings", name, value ? cJSON_CreateString(value) : NULL);
}

EXPORT void talnozoLinkSet(const char *name, int paramid)
{
    set_setting("links", name, cJSON_CreateNumber(paramid));
}

/* The pending value of the link (0: none); reset clears it once read. */
EXPORT int talnozoLinkGet(const char *name, int reset)
{
    cJSON *v = setting("links", name);
    int id = cJSON_IsNumber(v) ? v->valueint : 0;
    if (v && reset)
        set_setting("links", name, NULL);
    return id;
}

EXPORT int IsIapPurchased(const char *id)
{
    return cJSON_IsTrue(setting("iaps", id));
}

static cJSON *collection_from(const cJSON *meta)
{
    cJSON *c = cJSON_CreateObject(), *anchor = cJSON_GetObjectItemCaseSensitive(meta, "featured_anchor");
    seti(c, "id", geti(meta, "collection_id"));
    seti(c, "dl", 0);
    cJSON_AddStringToObject(c, "name", gets_(cJSON_GetObjectItemCaseSensitive(meta, "names"), "en"));
    cJSON_AddStringToObject(c, "msg", gets_(cJSON_GetObjectItemCaseSensitive(meta, "messages"), "en"));
    cJSON_AddStringToObject(c, "cat", gets_(meta, "event_category"));
    seti(c, "anchor", cJSON_IsNumber(anchor) ? anchor->valuedouble * 0.01 : 0.5);
    cJSON_AddItemToArray(child(L, "collections", 1), c);
    return c;
}

/* A bought collection is owned from now on (its files come with talnozoCollectionDownload). */
EXPORT void TalnozoIapSuccess(const char *productId, int isRestore)
{
    if (!productId)
        return;
    set_setting("iaps", productId, cJSON_CreateTrue());
    cJSON *meta = content_find("inapp", 0, productId, "pictures");
    if (meta && !by("collections", "id", geti(meta, "collection_id")))
    {
        collection_from(meta);
        save_doc(L);
    }
    cJSON_Delete(meta);
    nlog("purchase %s %s", productId, isRestore ? "restored" : "recorded");
}

/* ---- pictures ---- */

static cJSON *picture_from(const cJSON *meta, int sid, int col)
{
    cJSON *p = cJSON_CreateObject();
    int dday = geti(meta, "dday");
    seti(p, "id", next_id());
    seti(p, "sid", sid);
    seti(p, "col", col);
    seti(p, "st", meta ? ST_NONE : ST_FAILS);
    seti(p, "ty", dday ? TY_DAILY : *gets_(meta, "inapp") || *gets_(meta, "price") ? TY_INAPP : TY_PICTURE);
    seti(p, "mys", geti(meta, "mystery") != 0);
    seti(p, "done", 0);
    seti(p, "dday", dday);
    cJSON_AddStringToObject(p, "cat", gets_(meta, "event_category"));
    seti(p, "tmp", col == SINGLES);
    cJSON_AddItemToArray(child(L, "pictures", 1), p);
    return p;
}

static void keys(int id, char *icon, char *game)
{
    snprintf(icon, 64, "pictures/%d_icon.png", id);
    snprintf(game, 64, "pictures/%d.png", id);
}

/* The picture whose file this is (0: none). */
int picture_of_key(const char *file)
{
    int id = 0;
    if (!file || sscanf(file, "pictures/%d", &id) != 1)
        return 0;
    sync_dir();
    return by("pictures", "id", id) ? id : 0;
}

/* Downloads asked for finish at the next enumeration or update. */
void finish_downloads(void)
{
    int changed = 0;
    cJSON *e;
    sync_dir();
    cJSON_ArrayForEach(e, child(L, "pictures", 1))
        if (geti(e, "st") == ST_NONE)
        {
            seti(e, "st", geti(e, "col") == SINGLES ? ST_DOWNLOADED : ST_ACTIVE);
            changed = 1;
        }
    cJSON_ArrayForEach(e, child(L, "collections", 1))
        if (geti(e, "dl") == 1)
        {
            seti(e, "dl", 2);
            changed = 1;
        }
    if (changed)
        save_doc(L);
}

/* Fetches a server picture: from its content item (jContent), else from the content folder. */
EXPORT void talnozoSPictureDownload(int spicture_id, const char *jContent)
{
    sync_dir();
    cJSON *p = by("pictures", "sid", spicture_id);
    if (p && geti(p, "st") != ST_FAILS)
        return;
    cJSON *meta = jContent ? cJSON_Parse(jContent) : NULL;
    if (!meta)
        meta = content_find("picture_id", spicture_id, NULL, "icon");
    if (p)
        seti(p, "st", meta ? ST_NONE : ST_FAILS);
    else
        picture_from(meta, spicture_id, SINGLES);
    cJSON_Delete(meta);
    save_doc(L);
}

EXPORT void talnozoSPictureActivate(int spicture_id)
{
    sync_dir();
    cJSON *p = by("pictures", "sid", spicture_id);
    if (p && geti(p, "st") == ST_DOWNLOADED)
    {
        seti(p, "st", ST_ACTIVE);
        save_doc(L);
    }
}

EXPORT void talnozoPictureDelete(int internal_id)
{
    sync_dir();
    cJSON *p = by("pictures", "id", internal_id);
    if (p)
    {
        drop_picture(p);
        save_doc(L);
    }
}

EXPORT char *talnozoPictureKey(int picture_id)
{
    char icon[64], game[64];
    keys(picture_id, icon, game);
    return strdup(game);
}

EXPORT int talnozoPictureInfo(int internal_id, int *dday, int *spicture_id, char **category)
{
    sync_dir();
    cJSON *p = by("pictures", "id", internal_id);
    *dday = geti(p, "dday");
    *spicture_id = geti(p, "sid");
    *category = p ? strdup(gets_(p, "cat")) : NULL;
    return p != NULL;
}

EXPORT void talnozoOnPictureSolved(int internal_id)
{
    sync_dir();
    cJSON *p = by("pictures", "id", internal_id);
    if (p)
    {
        seti(p, "done", 1);
        save_doc(L);
    }
    nlog("picture %d solved", internal_id);
}

EXPORT int talnozoGetDailyCompleted(int yyyymm)
{
    int n = 0;
    cJSON *e;
    sync_dir();
    cJSON_ArrayForEach(e, child(L, "pictures", 1))
        n += geti(e, "done") && geti(e, "dday") / 100 == yyyymm;
    return n;
}

/* A photo of the player's (Facebook, camera, library) added as a picture of its own. */
EXPORT int talnozoSyspackAddPicture(const char *page, int picture_type)
{
    sync_dir();
    cJSON *p = picture_from(NULL, 0, SINGLES);
    seti(p, "st", ST_ACTIVE);
    seti(p, "ty", picture_type);
    save_doc(L);
    nlog("photo %s added as picture %d", page ? page : "", geti(p, "id"));
    return geti(p, "id");
}

/* The crop is a new (temporary) picture made from the old one. */
EXPORT int talnozoCropPicture(int picture_id, int x0, int y0, int w, int h, int nangle)
{
    sync_dir();
    cJSON *src = by("pictures", "id", picture_id);
    if (!src)
        return picture_id;
    cJSON *p = cJSON_Duplicate(src, 1);
    int id = next_id();
    seti(p, "id", id);
    seti(p, "tmp", 1);
    cJSON_AddItemToArray(child(L, "pictures", 1), p);
    save_doc(L);
    nlog("picture %d cropped to %d (%d,%d %dx%d, angle %d)", picture_id, id, x0, y0, w, h, nangle);
    return id;
}

EXPORT void talnozoPictureUnTemporary(int picture_id)
{
    sync_dir();
    cJSON *p = by("pictures", "id", picture_id);
    if (p)
    {
        seti(p, "tmp", 0);
        save_doc(L);
    }
}

EXPORT void talnozoPictureRemoveAllTemporary(void)
{
    sync_dir();
    cJSON *a = child(L, "pictures", 1);
    for (cJSON *e = a->child, *nx; e; e = nx)
    {
        nx = e->next;
        if (geti(e, "tmp"))
            drop_picture(e);
    }
    save_doc(L);
}

typedef void (*EnumPictures)(int, int, int, int, int, const char *, const char *, int, int, int, const char *);

EXPORT void talnozoEnumeratePictures(EnumPictures cb)
{
    cJSON *e;
    char icon[64], game[64];
    sync_dir();
    cJSON_ArrayForEach(e, child(L, "pictures", 1))
    {
        keys(geti(e, "id"), icon, game);
        cb(geti(e, "col"), geti(e, "sid"), geti(e, "id"), geti(e, "st"), geti(e, "ty"), icon, game,
           geti(e, "mys"), geti(e, "done"), geti(e, "dday"), gets_(e, "cat"));
    }
    finish_downloads();
}

typedef void (*EnumCompleted)(int, int);

EXPORT void talnozoEnumerateCompleted(EnumCompleted cb)
{
    cJSON *e;
    sync_dir();
    cJSON_ArrayForEach(e, child(L, "pictures", 1))
        if (geti(e, "done"))
            cb(geti(e, "id"), geti(e, "sid"));
}

/* ---- collections ---- */

typedef void (*EnumCollections)(int, const char *, const char *, float, const char *, const char *, const char *);

EXPORT void talnozoEnumerateCollections(EnumCollections cb)
{
    cJSON *e;
    char icon[64], featured[64];
    sync_dir();
    cJSON_ArrayForEach(e, child(L, "collections", 1))
    {
        int id = geti(e, "id"), here = geti(e, "dl") == 2;
        snprintf(icon, sizeof icon, here ? "collections/%d_icon.png" : "", id);
        snprintf(featured, sizeof featured, here ? "collections/%d_featured.png" : "", id);
        cb(id, icon, featured, (float)getd(e, "anchor"), gets_(e, "name"), gets_(e, "msg"), gets_(e, "cat"));
    }
    finish_downloads();
}

EXPORT void talnozoCollectionDownload(int collection_id)
{
    sync_dir();
    cJSON *meta = content_find("collection_id", collection_id, NULL, "pictures"), *c, *e;
    if (!meta)
    {
        nlog("collection %d not found", collection_id);
        return;
    }
    if (!(c = by("collections", "id", collection_id)))
        c = collection_from(meta);
    seti(c, "dl", 1);
    cJSON_ArrayForEach(e, cJSON_GetObjectItemCaseSensitive(meta, "pictures"))
        if (!by("pictures", "sid", geti(e, "picture_id")))
            picture_from(e, geti(e, "picture_id"), collection_id);
    cJSON_Delete(meta);
    save_doc(L);
}

/* The files go; the collection stays owned (to be downloaded again). */
EXPORT void talnozoCollectionDelete(int collection_id)
{
    sync_dir();
    cJSON *c = by("collections", "id", collection_id), *a = child(L, "pictures", 1);
    if (c)
        seti(c, "dl", 0);
    for (cJSON *e = a->child, *nx; e; e = nx)
    {
        nx = e->next;
        if (geti(e, "col") == collection_id)
            drop_picture(e);
    }
    save_doc(L);
}

/* ---- saved games ---- */

static cJSON *s_batch;

static cJSON *touch_save(int save_id, float time, int preview, int border)
{
    sync_dir();
    cJSON *s = by("saves", "id", save_id);
    if (s)
    {
        seti(s, "time", time);
        seti(s, "prev", preview);
        seti(s, "border", border);
        seti(s, "stamp", geti(L, "stamp") + 1);
        seti(L, "stamp", geti(L, "stamp") + 1);
    }
    return s;
}

EXPORT int talnozoSaveCreate(int picture_id, int rotation, int size, int hints_count)
{
    sync_dir();
    cJSON *s = cJSON_CreateObject();
    int id = next_id();
    seti(s, "id", id);
    seti(s, "pic", picture_id);
    seti(s, "rot", rotation);
    seti(s, "size", size);
    seti(s, "hints", hints_count);
    seti(s, "used", 0);
    seti(s, "done", 0);
    cJSON_AddItemToObject(s, "pieces", cJSON_CreateArray());
    cJSON_AddItemToArray(child(L, "saves", 1), s);
    touch_save(id, 0, 0, 0);
    save_doc(L);
    return id;
}

EXPORT void talnozoSaveBegin(void)
{
    cJSON_Delete(s_batch);
    s_batch = cJSON_CreateArray();
}

EXPORT void talnozoSaveAdd(int group, int xgrid, int ygrid, float xpos, float ypos, int rotation, int flags)
{
    double v[] = { group, xgrid, ygrid, xpos, ypos, rotation, flags };
    if (!s_batch)
        talnozoSaveBegin();
    cJSON_AddItemToArray(s_batch, cJSON_CreateDoubleArray(v, 7));
}

EXPORT int talnozoSaveCommit(int save_id, float time, int counter_preview, int counter_border)
{
    cJSON *s = touch_save(save_id, time, counter_preview, counter_border);
    if (!s_batch)
        talnozoSaveBegin();
    if (s)
    {
        put(s, "pieces", s_batch);
        save_doc(L);
    }
    else
        cJSON_Delete(s_batch);
    s_batch = NULL;
    return s != NULL;
}

/* Keeps the time and counters and makes this the save to continue first. */
EXPORT int talnozoSaveCommitActive(int save_id, float game_time, int counter_preview, int counter_border)
{
    cJSON *s = touch_save(save_id, game_time, counter_preview, counter_border);
    if (s)
        save_doc(L);
    return s != NULL;
}

EXPORT void talnozoSaveCompleted(int save_id, float game_time, int counter_preview, int counter_border)
{
    cJSON *s = touch_save(save_id, game_time, counter_preview, counter_border);
    if (s)
    {
        seti(s, "done", 1);
        save_doc(L);
    }
}

EXPORT void talnozoSaveSetHintsCount(int save_id, int hints_count, int hints_used)
{
    sync_dir();
    cJSON *s = by("saves", "id", save_id);
    if (s)
    {
        seti(s, "hints", hints_count);
        seti(s, "used", hints_used);
        save_doc(L);
    }
}

EXPORT int talnozoSavePicture(int save_id, int *hints_count, int *hints_used)
{
    sync_dir();
    cJSON *s = by("saves", "id", save_id);
    if (!s)
        return 0;
    *hints_count = geti(s, "hints");
    *hints_used = geti(s, "used");
    return geti(s, "pic");
}

typedef void (*EnumSaveElements)(int, int, int, double, double, int, int);

EXPORT void talnozoSaveLoad(int save_id, EnumSaveElements cb, float *game_time, int *counter_preview, int *counter_border)
{
    sync_dir();
    cJSON *s = by("saves", "id", save_id), *e;
    if (!s)
        return;
    cJSON_ArrayForEach(e, cJSON_GetObjectItemCaseSensitive(s, "pieces"))
    {
        double v[7] = { 0 };
        for (int i = 0; i < 7; i++)
            v[i] = cJSON_GetNumberValue(cJSON_GetArrayItem(e, i));
        cb((int)v[1], (int)v[2], (int)v[0], v[3], v[4], (int)v[5], (int)v[6]);
    }
    *game_time = (float)getd(s, "time");
    *counter_preview = geti(s, "prev");
    *counter_border = geti(s, "border");
}

/* Removes the save; answers the file to share (the picture's). */
EXPORT char *talnozoSaveDelete(int save_id, int preshare)
{
    (void)preshare;
    sync_dir();
    cJSON *s = by("saves", "id", save_id);
    if (!s)
        return NULL;
    char *key = talnozoPictureKey(geti(s, "pic"));
    drop("saves", "id", save_id);
    save_doc(L);
    return key;
}

/* Share of the joins made: 0 with every piece apart, 1 with all in one group (group > 0 joins pieces). */
static float completed(const cJSON *pieces)
{
    int n = cJSON_GetArraySize(pieces), parts = 0, groups[n > 0 ? n : 1], ng = 0;
    const cJSON *e;
    cJSON_ArrayForEach(e, pieces)
    {
        int g = (int)cJSON_GetNumberValue(cJSON_GetArrayItem(e, 0)), i = 0;
        while (g > 0 && i < ng && groups[i] != g)
            i++;
        if (g <= 0)
            parts++;
        else if (i == ng)
            groups[ng++] = g;
    }
    return n > 1 ? (float)(n - parts - ng) / (n - 1) : 0;
}

static int by_stamp(const void *a, const void *b)
{
    return geti(*(cJSON *const *)b, "stamp") - geti(*(cJSON *const *)a, "stamp");
}

typedef void (*EnumSaves)(const char *, const char *, int, int, float, int, int, int, int);

/* Unfinished saves, the last played first. */
EXPORT void talnozoEnumerateSaves(EnumSaves cb, int only_first)
{
    sync_dir();
    cJSON *a = child(L, "saves", 1), *e;
    int n = 0;
    cJSON **list = malloc((cJSON_GetArraySize(a) + 1) * sizeof *list);
    cJSON_ArrayForEach(e, a)
        if (!geti(e, "done"))
            list[n++] = e;
    qsort(list, n, sizeof *list, by_stamp);
    for (int i = 0; i < (only_first && n ? 1 : n); i++)
    {
        char icon[64], game[64];
        int pic = geti(list[i], "pic");
        cJSON *p = by("pictures", "id", pic);
        keys(pic, icon, game);
        cb(game, icon, geti(list[i], "id"), pic, completed(cJSON_GetObjectItemCaseSensitive(list[i], "pieces")),
           geti(list[i], "rot"), geti(list[i], "size"), p ? geti(p, "ty") : TY_PICTURE, geti(p, "mys"));
    }
    free(list);
}
