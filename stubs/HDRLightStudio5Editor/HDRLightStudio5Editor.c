/*
 * STAND-IN for the lighting editor, a separate program that can't be had
 * here. Built by the build with gcc into libHDRLightStudio5Editor.so, which the library's
 * HDRLightStudio5.dll.config maps in under Mono for three native libraries it calls:
 *   - the editor's connection library (HDRLS5Connection.dll): HDRLSC_Message, HDRLSC_SetCallback;
 *   - StrStub5.dll's string functions: HDRLSI_SetString, HDRLSI_SetString2;
 *   - kernel32's SetDllDirectory.
 * It keeps the editor's state in memory and answers from it with eDllReturn codes.
 * HDRLSE_Notify acts as the editor's user: it sends a notification with its payload to the
 * registered callback. HDRLSE_State describes the state, so a run can show what arrived.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

/* eDllReturn */
enum {
    HDRLS_OK = 0x00000000, HDRLS_NOT_INTIALISED = 0x10000001, HDRLS_NO_INTERFACE = 0x10000002,
    HDRLS_PARAM_ERROR = 0x10000003, HDRLS_UNSUPPORTED_VERSION = 0x10000006,
    HDRLS_UNKNOWN_MESSAGE = 0x10000008, HDRLS_CANNOT_DO_FUNCTION_NOW = 0x1000000B,
    HDRLS_FILE_NOT_FOUND = 0x1000000D, HDRLS_ALREADY_INITIALISED = 0x10000017
};

/* eDllMsg */
enum {
    HDRLS_MSG_INIT = 256, HDRLS_MSG_SET_SETTINGS = 257, HDRLS_MSG_SHOW = 259, HDRLS_MSG_HIDE = 260,
    HDRLS_MSG_LOAD_PROJECT = 262, HDRLS_MSG_SAVE_PROJECT = 263, HDRLS_MSG_EXIT = 266,
    HDRLS_MSG_SET_HOSTRENDERER = 772, HDRLS_MSG_FREE_HDRLS_ALLOCATED_MEMORY = 1024,
    HDRLS_MSG_LOAD_SCENE_FILE = 1025, HDRLS_MSG_SELECT_SCENE_FILE_CAMERA = 1283,
    HDRLS_MSG_SET_PROXY_FORMAT = 1285, HDRLS_MSG_LIGHTPAINT = 1287,
    HDRLS_NOTIF_HIDE_CLOSE = 1280, HDRLS_NOTIF_LOAD_COMPLETE = 1288, HDRLS_NOTIF_THUMBNAIL = 1289
};

enum { HDRLS_NEWEST_VERSION = 15, HDRLS_PF_TX = 3 };

/* CHDRLSLightPaint */
typedef struct { unsigned int op; float uv[2], world[3], camera[3]; } light_paint;

typedef int (*notif_none)(void);
typedef int (*notif_payload)(const void *);

static void *callbacks[HDRLS_NOTIF_THUMBNAIL + 1];
static char *strings[2];
static int handed_out; /* blocks handed out and not yet given back */

/* the editor's texts, in the order HDRLSE_State names them */
enum { HOST, BUILD, SETTINGS, HOST_ID, RENDERER_ID, PROJECT, SCENE, CAMERA, TEXT_COUNT };
static const char *const text_names[TEXT_COUNT] = {
    "host", "build", "settings", "hostid", "rendererid", "project", "scene", "camera"
};

static struct {
    int started, shown, has_paint;
    unsigned int version, proxy_format;
    char *text[TEXT_COUNT];
    light_paint paint;
} editor;

static void set_text(char **field, const char *text)
{
    free(*field);
    *field = text ? strdup(text) : NULL;
}

static int notify(unsigned int code)
{
    return callbacks[code] ? ((notif_none)callbacks[code])() : HDRLS_OK;
}

/* --- StrStub5.dll: each slot holds a copy of the last string handed over --- */
static void set_slot(int slot, char **out, const char *str)
{
    set_text(&strings[slot], str);
    *out = strings[slot];
}

void HDRLSI_SetString(char **out, const char *str) { set_slot(0, out, str); }
void HDRLSI_SetString2(char **out, const char *str) { set_slot(1, out, str); }

/* --- kernel32: there is no folder to search here --- */
int SetDllDirectory(const char *path) { (void)path; return 1; }

/* --- the editor's connection library --- */
int HDRLSC_SetCallback(unsigned int code, void *callback)
{
    if (code > HDRLS_NOTIF_THUMBNAIL)
        return HDRLS_PARAM_ERROR;
    callbacks[code] = callback;
    return HDRLS_OK;
}

int HDRLSC_Message(unsigned int msg, unsigned int value, void *data1, void *data2)
{
    if (msg == HDRLS_MSG_FREE_HDRLS_ALLOCATED_MEMORY) {
        free(data1);
        --handed_out;
        return HDRLS_OK;
    }
    if (msg == HDRLS_MSG_INIT) {
        if (editor.started)
            return HDRLS_ALREADY_INITIALISED;
        if (value > HDRLS_NEWEST_VERSION)
            return HDRLS_UNSUPPORTED_VERSION;
        for (int i = 0; i < TEXT_COUNT; ++i)
            set_text(&editor.text[i], NULL);
        memset(&editor, 0, sizeof editor);
        editor.started = 1;
        editor.version = value;
        set_text(&editor.text[HOST], data1);
        set_text(&editor.text[BUILD], data2);
        return HDRLS_OK;
    }
    if (!editor.started)
        return HDRLS_NOT_INTIALISED;

    switch (msg) {
    case HDRLS_MSG_SHOW:
        editor.shown = 1;
        return HDRLS_OK;
    case HDRLS_MSG_HIDE:
        editor.shown = 0;
        notify(HDRLS_NOTIF_HIDE_CLOSE);
        return HDRLS_OK;
    case HDRLS_MSG_EXIT:
        editor.shown = 0;
        editor.started = 0;
        notify(HDRLS_NOTIF_HIDE_CLOSE);
        return HDRLS_OK;
    case HDRLS_MSG_SET_SETTINGS:
        set_text(&editor.text[SETTINGS], data1);
        return HDRLS_OK;
    case HDRLS_MSG_SET_HOSTRENDERER:
        set_text(&editor.text[HOST_ID], data1);
        set_text(&editor.text[RENDERER_ID], data2);
        return HDRLS_OK;
    case HDRLS_MSG_LOAD_PROJECT:
        set_text(&editor.text[PROJECT], data1);
        notify(HDRLS_NOTIF_LOAD_COMPLETE);
        return HDRLS_OK;
    case HDRLS_MSG_SAVE_PROJECT:
        /* handed out; given back with HDRLS_MSG_FREE_HDRLS_ALLOCATED_MEMORY */
        *(char **)data1 = strdup(editor.text[PROJECT] ? editor.text[PROJECT] : "");
        ++handed_out;
        return HDRLS_OK;
    case HDRLS_MSG_LOAD_SCENE_FILE:
        /* an empty path clears the scene */
        if (*(const char *)data1 && access(data1, R_OK) != 0)
            return HDRLS_FILE_NOT_FOUND;
        set_text(&editor.text[SCENE], *(const char *)data1 ? data1 : NULL);
        set_text(&editor.text[CAMERA], NULL);
        return HDRLS_OK;
    case HDRLS_MSG_SELECT_SCENE_FILE_CAMERA:
        if (!editor.text[SCENE])
            return HDRLS_CANNOT_DO_FUNCTION_NOW;
        set_text(&editor.text[CAMERA], data1);
        return HDRLS_OK;
    case HDRLS_MSG_SET_PROXY_FORMAT:
        if (value > HDRLS_PF_TX)
            return HDRLS_PARAM_ERROR;
        editor.proxy_format = value;
        return HDRLS_OK;
    case HDRLS_MSG_LIGHTPAINT:
        editor.paint = *(const light_paint *)data1;
        editor.has_paint = 1;
        return HDRLS_OK;
    }
    return HDRLS_UNKNOWN_MESSAGE;
}

/* --- the editor's user: a light or an environment map changed in the editor --- */
int HDRLSE_Notify(unsigned int code, const void *payload)
{
    if (!editor.started)
        return HDRLS_NOT_INTIALISED;
    if (code > HDRLS_NOTIF_THUMBNAIL)
        return HDRLS_PARAM_ERROR;
    if (!callbacks[code])
        return HDRLS_NO_INTERFACE;
    return ((notif_payload)callbacks[code])(payload);
}

/* one line: started, shown, version, proxy format, memory handed out, each text, the last light paint */
const char *HDRLSE_State(void)
{
    static char state[16384];
    const light_paint *p = &editor.paint;
    int n = snprintf(state, sizeof state, "started=%d shown=%d version=%u proxy=%u handedout=%d",
                     editor.started, editor.shown, editor.version, editor.proxy_format, handed_out);
    for (int i = 0; i < TEXT_COUNT && n < (int)sizeof state; ++i)
        n += snprintf(state + n, sizeof state - n, " %s=%s", text_names[i],
                      editor.text[i] ? editor.text[i] : "");
    if (editor.has_paint && n < (int)sizeof state)
        snprintf(state + n, sizeof state - n, " lightpaint=%u uv=%g,%g world=%g,%g,%g camera=%g,%g,%g",
                 p->op, p->uv[0], p->uv[1], p->world[0], p->world[1], p->world[2], p->camera[0],
                 p->camera[1], p->camera[2]);
    return state;
}
