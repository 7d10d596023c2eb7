/* Stand-in for the native library TALNOZOSystemANDROID (the game's engine plugin, which Unity does not
   run here): start-up and callbacks, textures (blank placeholders), device answers, dates, and the
   services this machine has none of (Facebook sign-in, photo library, camera), which answer
   "not logged in" / "no permission". */
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include "native.h"

typedef void (*Action)(void);
typedef void (*ActionInt)(int);
typedef void (*LogFn)(const char *);
typedef void (*TextureFn)(void *obj, void *texture, int width, int height, int picture_id);

enum { PH_NO_AUTH = 2 };                  /* enPhotosState.noAuth */
enum { FB_NONE = 1 };                     /* FacebookLoginState.None */
enum { FB_FAILED = 2 };                   /* FacebookState.Failed */
enum { TEX_SIZE = 128 };

static LogFn s_log;
static TextureFn s_texture;
static Action s_memoryWarning, s_adsRemoved, s_shouldReward, s_inAppContinued;
static ActionInt s_soundsOn, s_inAppState;
static int s_someInDeck, s_random;
static char s_screen[128];

void nlog(const char *fmt, ...)
{
    char buf[1024];
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(buf, sizeof buf, fmt, ap);
    va_end(ap);
    if (s_log)
        s_log(buf);
    else
        fprintf(stderr, "[native] %s\n", buf);
}

/* ---- start-up and callbacks ---- */

EXPORT void talnozoInitialize_1(void)
{
    srandom((unsigned)time(NULL) ^ (unsigned)getpid());
    s_random = 1;
}

EXPORT void talnozoInitialize_2(LogFn log, TextureFn loadedTexture, Action memoryWarning, Action adsRemoved, ActionInt soundsOn)
{
    s_log = log;
    s_texture = loadedTexture;
    s_memoryWarning = memoryWarning;
    s_adsRemoved = adsRemoved;
    s_soundsOn = soundsOn;
}

EXPORT void talnozoInitializeInApps(ActionInt inAppState, Action inAppContinued)
{
    s_inAppState = inAppState;
    s_inAppContinued = inAppContinued;
}

EXPORT void talnozoSetDelegateShouldReward(Action shouldReward)
{
    s_shouldReward = shouldReward;
}

/* Called every frame of the play screen: finishes the downloads asked for. */
EXPORT void talnozoUpdate(void)
{
    finish_downloads();
}

/* ---- textures: a texture is a number (as a GL texture name is) naming a blank RGBA buffer ---- */

static unsigned char **s_tex;
static int s_ntex;

static void answer(void *obj, int ok, int picture_id)
{
    if (!s_texture)
        return;
    if (!ok)
    {
        s_texture(obj, NULL, 0, 0, 0);
        return;
    }
    int id = 0;
    while (id < s_ntex && s_tex[id])
        id++;
    if (id == s_ntex)
    {
        s_tex = realloc(s_tex, ++s_ntex * sizeof *s_tex);
    }
    s_tex[id] = malloc(TEX_SIZE * TEX_SIZE * 4);
    memset(s_tex[id], 0xff, TEX_SIZE * TEX_SIZE * 4);
    s_texture(obj, (void *)(intptr_t)(id + 1), TEX_SIZE, TEX_SIZE, picture_id);
}

static void unload_texture(int texture)
{
    if (texture > 0 && texture <= s_ntex)
    {
        free(s_tex[texture - 1]);
        s_tex[texture - 1] = NULL;
    }
}

/* The render-thread function that frees the texture given as the event id. */
EXPORT void *ptr_talnozoUnloadTexture(void)
{
    return (void *)unload_texture;
}

EXPORT void talnozoFileTexture(void *obj, const char *file, float priority)
{
    (void)priority;
    answer(obj, file && *file, picture_of_key(file));
}

EXPORT void talnozoUrlTexture(void *obj, const char *url, float priority, const char *event_name)
{
    (void)priority;
    (void)event_name;
    answer(obj, url && *url, 0);
}

EXPORT void talnozoFacebookPhotoTexture(void *obj, const char *photo, int isUrl, float priority)
{
    (void)photo, (void)isUrl, (void)priority;
    answer(obj, 0, 0);
}

EXPORT void talnozoPhotoTexture(void *obj, const char *photo_id, int isGame, float priority)
{
    (void)photo_id, (void)isGame, (void)priority;
    answer(obj, 0, 0);
}

/* Answers are given inside the request, so nothing is ever left to cancel. */
EXPORT void talnozoCancelTexture(void *obj)
{
    (void)obj;
}

/* ---- device ---- */

EXPORT int talnozoGetMaxTextureSize(int *allowHighResolution)
{
    *allowHighResolution = 1;
    return 4096;
}

EXPORT int talnozoRandom(int upper_bound)
{
    if (!s_random)
        talnozoInitialize_1();
    return upper_bound > 0 ? (int)(random() % upper_bound) : 0;
}

EXPORT float talnozoSystemGetVolume(void)
{
    return 1.0f;
}

/* No override of the per-size connection distance. */
EXPORT int talnozoGameConnectionDistance(float *connectionDistance)
{
    (void)connectionDistance;
    return 0;
}

EXPORT char *talnozoGetActiveConnection(void)
{
    return strdup("wifi");
}

EXPORT void talnozoAdsSetIsSomeInDeck(int isSome)
{
    s_someInDeck = isSome;
}

EXPORT void talnozoOpenUrl(const char *url)
{
    nlog("open url %s", url ? url : "");
}

EXPORT void talnozoOpenSettingsApp(void)
{
    nlog("open settings app");
}

EXPORT void talnozoAlert1(const char *message, const char *ok)
{
    nlog("alert: %s [%s]", message ? message : "", ok ? ok : "");
}

EXPORT void talnozoSetActiveScreen(const char *event_name)
{
    snprintf(s_screen, sizeof s_screen, "%s", event_name ? event_name : "");
    nlog("screen %s", s_screen);
}

EXPORT void talnozoSetActiveScreenTimed(const char *screen_name, int is_unity)
{
    nlog("screen timed %s%s", screen_name ? screen_name : "", is_unity ? "" : " (native)");
}

EXPORT void talnozoAppEntered(void)
{
    nlog("app entered");
}

/* yyyymmdd in English: "January" (only_month), "January 5, 2024", parts left out when zero. */
EXPORT char *talnozoLocalizedDate(int dday, int only_month)
{
    static const char *months[] = { "January", "February", "March", "April", "May", "June", "July",
                                    "August", "September", "October", "November", "December" };
    int y = dday / 10000, m = dday / 100 % 100, d = dday % 100;
    char buf[64];
    if (m < 1 || m > 12)
        return strdup("");
    int n = snprintf(buf, sizeof buf, "%s", months[m - 1]);
    if (!only_month && d)
        n += snprintf(buf + n, sizeof buf - n, " %d%s", d, y ? "," : "");
    if (!only_month && y)
        snprintf(buf + n, sizeof buf - n, " %d", y);
    return strdup(buf);
}

/* ---- services not on this machine ---- */

EXPORT int talnozoFacebookLoginState(char **user_name, int reset_error)
{
    (void)reset_error;
    *user_name = NULL;
    return FB_NONE;
}

EXPORT void talnozoFacebookLogin(int ui)
{
    nlog("facebook sign-in is not available%s", ui ? "" : " (silent)");
}

EXPORT int talnozoFacebookLoadPictures(int page, int *nextPage, void *cb)
{
    (void)page, (void)cb;
    *nextPage = 0;
    return FB_FAILED;
}

EXPORT void talnozoPhotosInitialize(void)
{
    nlog("photo library: no permission");
}

EXPORT int talnozoPhotosEnumerate(void *cb)
{
    (void)cb;
    return PH_NO_AUTH;
}

EXPORT void talnozoCameraInitialize(void)
{
    nlog("camera: no permission");
}

EXPORT void talnozoCameraTake(void)
{
    nlog("camera: no permission");
}

EXPORT int talnozoCameraState(void)
{
    return PH_NO_AUTH;
}

/* No picture is ever taken: -1 (cancelled). */
EXPORT char *talnozoCameraPictureId(int *picture_id)
{
    *picture_id = -1;
    return NULL;
}
