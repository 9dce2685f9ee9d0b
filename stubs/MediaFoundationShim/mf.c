/* Stands in for the parts of Media Foundation (mfplat.dll, mfreadwrite.dll) that Mp4Writer
 * calls: media types, samples, memory buffers and an MP4 sink writer, as COM objects with the
 * same vtable slots. The sink writer encodes H.264 with the ffmpeg program; RGB32 rows are
 * top-down for a positive MF_MT_DEFAULT_STRIDE, bottom-up otherwise, as in Media Foundation.
 * ffmpeg takes frames at the input's constant rate, so each sample's frame is held until the next
 * sample's time (the last one for its duration): the clip keeps the times the samples carry.
 * Built as libmfplat.dll.so and libmfreadwrite.dll.so beside the exe, where Mono looks for them. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/wait.h>

typedef struct { uint8_t bytes[16]; } GUID;
typedef int32_t HRESULT;
#define S_OK 0
#define E_FAIL ((HRESULT)0x80004005)
#define E_NOTIMPL ((HRESULT)0x80004001)

typedef struct Object {
    void **vtable;
    int references;
    /* media type */
    uint64_t frameSize, frameRate; uint32_t bitrate; int32_t stride;
    /* buffer */
    uint8_t *data; uint32_t length, capacity;
    /* sample */
    struct Object *buffer; int64_t time, duration;
    /* sink writer */
    char *path; struct Object *input; uint32_t outputBitrate; FILE *encoder; struct Object *held; int64_t written;
} Object;

/* Attribute keys in the byte order of .NET's Guid(string) layout. */
static const GUID FrameSize = {{0x3d,0xc3,0x52,0x16,0xb2,0xd6,0x12,0x40,0xb8,0x34,0x72,0x03,0x08,0x49,0xa3,0x7d}};
static const GUID FrameRate = {{0xe8,0xa2,0x59,0xc4,0x2c,0x3d,0x44,0x4e,0xb1,0x32,0xfe,0xe5,0x15,0x6c,0x7b,0xb0}};
static const GUID Bitrate = {{0x24,0x26,0x33,0x20,0x0d,0xfb,0x9e,0x4d,0xbd,0x0d,0xcb,0xf6,0x78,0x6c,0x10,0x2e}};
static const GUID Stride = {{0x48,0x4e,0x4b,0x64,0x02,0x1e,0x16,0x45,0xb0,0xeb,0xc0,0x1c,0xa9,0xd4,0x9a,0xc6}};

static HRESULT NotImplemented(void) { return E_NOTIMPL; }
static uint32_t AddRef(Object *self) { return ++self->references; }
static uint32_t Release(Object *self) {
    if (--self->references) return self->references;
    if (self->buffer) Release(self->buffer);
    if (self->input) Release(self->input);
    if (self->held) Release(self->held);
    if (self->encoder) pclose(self->encoder);
    free(self->data); free(self->path); free(self);
    return 0;
}

static Object *Create(void **vtable) {
    Object *self = calloc(1, sizeof(Object));
    self->vtable = vtable; self->references = 1;
    return self;
}

static void Fill(void **vtable, int slots) {
    if (vtable[0]) return;
    for (int i = 0; i < slots; i++) vtable[i] = (void *)NotImplemented;
    vtable[1] = (void *)AddRef; vtable[2] = (void *)Release;
}

/* IMFMediaType (IMFAttributes): SetUINT32 21, SetUINT64 22, SetGUID 24. */
static HRESULT SetUInt32(Object *self, const GUID *key, uint32_t value) {
    if (!memcmp(key, &Bitrate, 16)) self->bitrate = value;
    if (!memcmp(key, &Stride, 16)) self->stride = (int32_t)value;
    return S_OK;
}
static HRESULT SetUInt64(Object *self, const GUID *key, uint64_t value) {
    if (!memcmp(key, &FrameSize, 16)) self->frameSize = value;
    if (!memcmp(key, &FrameRate, 16)) self->frameRate = value;
    return S_OK;
}
static HRESULT SetGuid(Object *self, const GUID *key, const GUID *value) { return S_OK; }
static void *typeTable[40];

HRESULT MFStartup(int version, int flags) { return S_OK; }
HRESULT MFShutdown(void) { return S_OK; }

HRESULT MFCreateMediaType(Object **type) {
    Fill(typeTable, 40);
    typeTable[21] = (void *)SetUInt32; typeTable[22] = (void *)SetUInt64; typeTable[24] = (void *)SetGuid;
    *type = Create(typeTable);
    return S_OK;
}

/* IMFMediaBuffer: Lock 3, Unlock 4, SetCurrentLength 6. */
static HRESULT Lock(Object *self, uint8_t **data, uint32_t *max, uint32_t *current) {
    *data = self->data;
    if (max) *max = self->capacity;
    if (current) *current = self->length;
    return S_OK;
}
static HRESULT Unlock(Object *self) { return S_OK; }
static HRESULT SetCurrentLength(Object *self, uint32_t length) {
    if (length > self->capacity) return E_FAIL;
    self->length = length;
    return S_OK;
}
static void *bufferTable[10];

HRESULT MFCreateMemoryBuffer(uint32_t size, Object **buffer) {
    Fill(bufferTable, 10);
    bufferTable[3] = (void *)Lock; bufferTable[4] = (void *)Unlock; bufferTable[6] = (void *)SetCurrentLength;
    Object *self = Create(bufferTable);
    if (!(self->data = malloc(size ? size : 1))) { free(self); return E_FAIL; }
    self->capacity = size;
    *buffer = self;
    return S_OK;
}

/* IMFSample: SetSampleTime 36, SetSampleDuration 38, AddBuffer 42 (times in 100 ns). */
static HRESULT SetTime(Object *self, int64_t value) { self->time = value; return S_OK; }
static HRESULT SetDuration(Object *self, int64_t value) { self->duration = value; return S_OK; }
static HRESULT AddBuffer(Object *self, Object *buffer) {
    if (self->buffer) return E_NOTIMPL;
    AddRef(buffer); self->buffer = buffer;
    return S_OK;
}
static void *sampleTable[50];

HRESULT MFCreateSample(Object **sample) {
    Fill(sampleTable, 50);
    sampleTable[36] = (void *)SetTime; sampleTable[38] = (void *)SetDuration; sampleTable[42] = (void *)AddBuffer;
    *sample = Create(sampleTable);
    return S_OK;
}

/* IMFSinkWriter: AddStream 3, SetInputMediaType 4, BeginWriting 5, WriteSample 6, Finalize 11. */
static HRESULT AddStream(Object *self, Object *output, uint32_t *stream) {
    self->outputBitrate = output->bitrate;
    *stream = 0;
    return S_OK;
}
static HRESULT SetInputMediaType(Object *self, uint32_t stream, Object *input, void *attributes) {
    if (stream) return E_FAIL;
    AddRef(input); self->input = input;
    return S_OK;
}
static HRESULT BeginWriting(Object *self) {
    Object *in = self->input;
    char command[4096];
    if (!in || self->encoder) return E_FAIL;
    snprintf(command, sizeof command,
        "exec ffmpeg -loglevel error -y -f rawvideo -pix_fmt bgr0 -s %ux%u -r %u/%u -i - -c:v libx264 -pix_fmt yuv420p -b:v %u -f mp4 '%s'",
        (unsigned)(in->frameSize >> 32), (unsigned)in->frameSize, (unsigned)(in->frameRate >> 32),
        (unsigned)in->frameRate ? (unsigned)in->frameRate : 1, self->outputBitrate, self->path);
    return (self->encoder = popen(command, "w")) ? S_OK : E_FAIL;
}
/* Writes the held frame until the output reaches time (at least once), then lets it go. */
static HRESULT WriteHeld(Object *self, int64_t time) {
    Object *buffer = self->held->buffer;
    uint32_t width = (uint32_t)(self->input->frameSize >> 32), row = width * 4;
    uint32_t height = (uint32_t)self->input->frameSize;
    uint64_t rate = self->input->frameRate, per = (uint32_t)rate ? (uint32_t)rate : 1;
    int64_t until = (time * (int64_t)(rate >> 32) + (int64_t)per * 5000000) / ((int64_t)per * 10000000);
    HRESULT result = S_OK;
    do {
        for (uint32_t y = 0; y < height && result == S_OK; y++) {
            uint32_t source = self->input->stride > 0 ? y : height - 1 - y;
            if (fwrite(buffer->data + (size_t)source * row, 1, row, self->encoder) != row) result = E_FAIL;
        }
    } while (result == S_OK && ++self->written < until);
    Release(self->held);
    self->held = NULL;
    return result;
}
static HRESULT WriteSample(Object *self, uint32_t stream, Object *sample) {
    Object *buffer = sample->buffer;
    uint32_t size = (uint32_t)(self->input->frameSize >> 32) * 4 * (uint32_t)self->input->frameSize;
    if (!self->encoder || stream || !buffer || buffer->length < size) return E_FAIL;
    HRESULT result = self->held ? WriteHeld(self, sample->time) : S_OK;
    AddRef(sample); self->held = sample;
    return result;
}
static HRESULT Finalize(Object *self) {
    if (!self->encoder) return E_FAIL;
    HRESULT result = self->held ? WriteHeld(self, self->held->time + self->held->duration) : S_OK;
    int status = pclose(self->encoder);
    self->encoder = NULL;
    return result == S_OK && WIFEXITED(status) && WEXITSTATUS(status) == 0 ? S_OK : E_FAIL;
}
static void *writerTable[15];

HRESULT MFCreateSinkWriterFromURL(const uint16_t *url, void *byteStream, void *attributes, Object **writer) {
    Fill(writerTable, 15);
    writerTable[3] = (void *)AddStream; writerTable[4] = (void *)SetInputMediaType;
    writerTable[5] = (void *)BeginWriting; writerTable[6] = (void *)WriteSample; writerTable[11] = (void *)Finalize;
    size_t n = 0;
    while (url[n]) n++;
    char *path = malloc(n * 3 + 1), *p = path;
    for (size_t i = 0; i < n; i++) {
        uint16_t c = url[i];
        if (c == '\'') { free(path); return E_FAIL; }
        if (c < 0x80) *p++ = (char)c;
        else if (c < 0x800) { *p++ = 0xC0 | (c >> 6); *p++ = 0x80 | (c & 0x3F); }
        else { *p++ = 0xE0 | (c >> 12); *p++ = 0x80 | ((c >> 6) & 0x3F); *p++ = 0x80 | (c & 0x3F); }
    }
    *p = 0;
    Object *self = Create(writerTable);
    self->path = path;
    *writer = self;
    return S_OK;
}
