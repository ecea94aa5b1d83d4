/* Stand-in for Canon's EDSDK native library (libEDSDK.so), which these machines lack, and for
 * the camera behind it: one camera that keeps the properties it is set to, streams BMP live view
 * frames while the PC gets the EVF output, and offers each shot (a landscape BMP) to the host.
 * Built by Stubs.csproj; Mono loads it for DllImport("EDSDK.dll"). */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

enum { OK = 0, INTERNAL_ERROR = 0x02, INVALID_PARAMETER = 0x60, INVALID_HANDLE = 0x61,
       SESSION_NOT_OPEN = 0x2003, OBJECT_NOTREADY = 0xA102 };
enum { LIST = 1, CAMERA, ITEM, STREAM, EVF };
enum { SAVE_TO = 0x0B, HOST = 2, EVF_OUTPUT_DEVICE = 0x500, PC = 2, PRESS_SHUTTER_BUTTON = 4,
       COMPLETELY = 3, DIR_ITEM_REQUEST_TRANSFER = 0x208 };

typedef struct { int kind, count; } Ref;
typedef struct { Ref ref; FILE *file; unsigned char *data; uint64_t length; } Stream;
typedef struct { Ref ref; Stream *stream; } Evf;
typedef struct { uint64_t size; int32_t isFolder; uint32_t groupID, option; char fileName[256]; uint32_t format, dateTime; } DirItemInfo;
typedef struct { int32_t freeClusters, bytesPerSector, reset; } Capacity;
typedef struct { uint32_t id, size; unsigned char data[32]; } Property;
typedef int32_t (*ObjectHandler)(uint32_t event, void *ref, void *context);

static Ref cameraList = { LIST, 1 }, camera = { CAMERA, 1 }, item = { ITEM, 1 };
static int initialized, session, pressed, shots, frames, propertyCount;
static Property properties[32];
static Capacity capacity;
static ObjectHandler objectHandler;
static void *objectContext;
static unsigned char *shot;
static uint32_t shotLength;

#define CHECK(r, k) if (!initialized) return INTERNAL_ERROR; if (!(r) || ((Ref *)(r))->kind != (k)) return INVALID_HANDLE
#define SESSION if (!session) return SESSION_NOT_OPEN

static Property *find(uint32_t id, int create)
{
    for (int i = 0; i < propertyCount; i++)
        if (properties[i].id == id) return &properties[i];
    if (!create || propertyCount == 32) return NULL;
    properties[propertyCount].id = id;
    return &properties[propertyCount++];
}

static int32_t intProperty(uint32_t id)
{
    int32_t value = 0;
    Property *p = find(id, 0);
    if (p && p->size == 4) memcpy(&value, p->data, 4);
    return value;
}

/* A 24-bit BMP of one shade (little-endian header, as on x86-64 and Arm64). */
static unsigned char *bmp(int32_t width, int32_t height, int shade, uint32_t *length)
{
    uint32_t row = (width * 3 + 3) & ~3u;
    *length = 54 + row * height;
    uint32_t header[] = { *length, 0, 54, 40, width, height, 1 | 24 << 16, 0, 0, 0, 0, 0, 0 };
    unsigned char *b = malloc(*length);
    b[0] = 'B';
    b[1] = 'M';
    memcpy(b + 2, header, sizeof header);
    memset(b + 54, shade, row * height);
    return b;
}

static void put(Stream *s, const unsigned char *data, uint64_t length)
{
    if (s->file) {
        fwrite(data, 1, length, s->file);
        return;
    }
    free(s->data);
    s->data = malloc(length);
    memcpy(s->data, data, length);
    s->length = length;
}

static Stream *newStream(FILE *file, uint64_t length)
{
    Stream *s = calloc(1, sizeof *s);
    *s = (Stream){ { STREAM, 1 }, file, calloc(1, length + 1), length };
    return s;
}

int32_t EdsInitializeSDK(void) { initialized = 1; return OK; }

int32_t EdsTerminateSDK(void)
{
    initialized = session = 0;
    objectHandler = NULL;
    return OK;
}

int32_t EdsGetCameraList(void **list)
{
    if (!initialized) return INTERNAL_ERROR;
    cameraList.count++;
    *list = &cameraList;
    return OK;
}

int32_t EdsGetChildCount(void *list, uint32_t *count) { CHECK(list, LIST); *count = 1; return OK; }

int32_t EdsGetChildAtIndex(void *list, int32_t index, void **child)
{
    CHECK(list, LIST);
    if (index != 0) return INVALID_PARAMETER;
    camera.count++;
    *child = &camera;
    return OK;
}

uint32_t EdsRelease(void *r)
{
    Ref *ref = r;
    if (!ref || ref->count <= 0) return 0xFFFFFFFF;
    if (--ref->count > 0 || ref->kind < STREAM) return ref->count;
    if (ref->kind == STREAM && ((Stream *)r)->file) fclose(((Stream *)r)->file);
    if (ref->kind == STREAM) free(((Stream *)r)->data);
    free(r);
    return 0;
}

int32_t EdsOpenSession(void *cam) { CHECK(cam, CAMERA); session = 1; return OK; }

int32_t EdsCloseSession(void *cam) { CHECK(cam, CAMERA); SESSION; session = 0; return OK; }

int32_t EdsGetPropertyData(void *cam, uint32_t id, int32_t param, uint32_t size, void *out)
{
    CHECK(cam, CAMERA); SESSION;
    Property *p = find(id, 0);
    if (!p || p->size != size || !out) return INVALID_PARAMETER;
    memcpy(out, p->data, size);
    return OK;
}

int32_t EdsSetPropertyData(void *cam, uint32_t id, int32_t param, uint32_t size, const void *in)
{
    CHECK(cam, CAMERA); SESSION;
    Property *p = size <= 32 && in ? find(id, 1) : NULL;
    if (!p) return INVALID_PARAMETER;
    p->size = size;
    memcpy(p->data, in, size);
    return OK;
}

int32_t EdsSetCapacity(void *cam, Capacity c) { CHECK(cam, CAMERA); SESSION; capacity = c; return OK; }

int32_t EdsSetObjectEventHandler(void *cam, uint32_t event, ObjectHandler handler, void *context)
{
    CHECK(cam, CAMERA); SESSION;
    objectHandler = handler;
    objectContext = context;
    return OK;
}

/* A full press then a release takes a shot; saved to a host that told its capacity, the shot is
 * offered through the object event handler. */
int32_t EdsSendCommand(void *cam, uint32_t command, int32_t param)
{
    CHECK(cam, CAMERA); SESSION;
    if (command != PRESS_SHUTTER_BUTTON) return INVALID_PARAMETER;
    if (param == COMPLETELY) {
        pressed = 1;
    } else if (param == 0 && pressed) {
        pressed = 0;
        free(shot);
        shot = bmp(60, 40, 40 * ++shots % 256, &shotLength);
        if ((intProperty(SAVE_TO) & HOST) && capacity.freeClusters > 0 && objectHandler)
            objectHandler(DIR_ITEM_REQUEST_TRANSFER, &item, objectContext);
    }
    return OK;
}

int32_t EdsGetDirectoryItemInfo(void *it, DirItemInfo *info)
{
    CHECK(it, ITEM);
    if (!shot) return INVALID_HANDLE;
    memset(info, 0, sizeof *info);
    info->size = shotLength;
    snprintf(info->fileName, sizeof info->fileName, "IMG_%04d.BMP", shots);
    return OK;
}

int32_t EdsCreateFileStream(const char *path, uint32_t disposition, uint32_t access, void **out)
{
    if (!initialized) return INTERNAL_ERROR;
    FILE *file = fopen(path, access == 0 ? "rb" : "w+b");
    if (!file) return INVALID_PARAMETER;
    *out = newStream(file, 0);
    return OK;
}

int32_t EdsDownload(void *it, uint64_t size, void *s)
{
    CHECK(it, ITEM); CHECK(s, STREAM);
    if (!shot || size > shotLength) return INVALID_PARAMETER;
    put(s, shot, size);
    return OK;
}

int32_t EdsDownloadComplete(void *it) { CHECK(it, ITEM); return OK; }

int32_t EdsCreateMemoryStream(uint64_t size, void **out)
{
    if (!initialized) return INTERNAL_ERROR;
    *out = newStream(NULL, size);
    return OK;
}

int32_t EdsCreateEvfImageRef(void *s, void **out)
{
    CHECK(s, STREAM);
    Evf *evf = malloc(sizeof *evf);
    *evf = (Evf){ { EVF, 1 }, s };
    *out = evf;
    return OK;
}

/* A new frame about every 33 ms while the EVF output goes to the PC. */
int32_t EdsDownloadEvfImage(void *cam, void *evf)
{
    CHECK(cam, CAMERA); SESSION; CHECK(evf, EVF);
    if (!(intProperty(EVF_OUTPUT_DEVICE) & PC)) return OBJECT_NOTREADY;
    usleep(33000);
    uint32_t length;
    unsigned char *frame = bmp(64, 48, 8 * frames++ % 256, &length);
    put(((Evf *)evf)->stream, frame, length);
    free(frame);
    return OK;
}

int32_t EdsGetPointer(void *s, void **out) { CHECK(s, STREAM); *out = ((Stream *)s)->data; return OK; }

int32_t EdsGetLength(void *s, uint64_t *out) { CHECK(s, STREAM); *out = ((Stream *)s)->length; return OK; }
