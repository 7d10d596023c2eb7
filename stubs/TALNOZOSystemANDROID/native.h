/* Stand-in for the native library TALNOZOSystemANDROID (the game's engine plugin, which Unity does not
   run here): shared helpers of content.c, library.c and system.c. */
#ifndef NATIVE_H
#define NATIVE_H
#include <cjson/cJSON.h>

#define EXPORT __attribute__((visibility("default")))

char *dupstr(const char *s);
const char *content_dir(void);
cJSON *read_json(const char *path);
int write_json(const char *path, const cJSON *j);
void nlog(const char *fmt, ...) __attribute__((format(printf, 1, 2)));
/* A copy of the first object in the content files whose `key` equals ival (or sval) and that has `need`. */
cJSON *content_find(const char *key, int ival, const char *sval, const char *need);
int picture_of_key(const char *file);
void finish_downloads(void);

#endif
