/*
 * win32stub.c - STAND-IN for the Windows DLLs (kernel32, user32, hid, setupapi) and for the
 * infrared light-pen camera. Used only on machines without Windows, where Mono attaches it to
 * ObdaNor.exe through the dllmap in ObdaNor.exe.config. It is NOT part of the product.
 *
 * It follows the rules in STANDIN.md: no canned answers. What the program sends is answered by
 * those rules and written to the log (STUB_LOG, else stderr); what the camera sees comes from
 * the files named by STUB_PEN, STUB_FRAMES and STUB_FLASH. STUB_WINDOWS lists the windows that
 * exist; STUB_NODEVICE=1 hides the device. A setting is taken again when its value changes.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

typedef int BOOL;
typedef uint32_t DWORD;

#define EXPORT __attribute__((visibility("default")))
#define VID 0x1A2B
#define PID 0x0C03
#define VER 0x0100
static const char DEVPATH[] =
    "\\\\?\\hid#vid_1a2b&pid_0c03#7&1f2a3b4c&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}";
static const unsigned char HID_GUID[16] = { /* {4D1E55B2-F16F-11CF-88CB-001111000030} */
    0xB2, 0x55, 0x1E, 0x4D, 0x6F, 0xF1, 0xCF, 0x11,
    0x88, 0xCB, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30 };

#define MODE_IDLE 1
#define MODE_PREVIEW 3
#define MODE_TRACK 32
#define FLASH_N 1024
#define FW 640
#define FH 480
#define WAIT_TIMEOUT 258

/* ---------- shared state: everything below is guarded by mu (recursive, so that logf_ can
 * take it too); cv is broadcast on any change. Kept settings are copies, "" when unset. */
static pthread_mutex_t mu = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
static pthread_cond_t cv;

static int logfd = 2;
static char *log_path;
static int mode = MODE_IDLE;
static int preview_idx;            /* next of the 80 preview-stream reports */

static unsigned char flash[FLASH_N];
static char *flash_path;

static char *frames_env, *frames_buf, *frame_files[64];
static int nframes, scans;         /* scans: block requests at (0,0) seen so far */
static unsigned char frame[FH][FW];

static char *windows_env, *windows_buf, *windows[64];
static int nwindows;

static char *pen_path;             /* the STUB_PEN file that the pen thread follows */
static int pen_gen;                /* counts the changes of STUB_PEN */

enum { H_FREE, H_DEV, H_EVENT, H_SET };
static struct hobj { int kind, manual, signalled; } hs[256];
#define HBASE 0x100                /* handle = HBASE + 4*slot, lowest free slot first */

#define QN 1024
struct queue { unsigned char r[QN][64]; int head, n; };
static struct queue syncq;         /* flash answers and image blocks: synchronous reads only */
static struct queue penq;          /* pen reports: whichever read asks first, in tracking mode */

/* ---------- settings: 1 when the variable's value differs from the copy in *kept, which then
 * takes the new value (caller holds mu) */
static int setting(const char *name, char **kept)
{
    const char *v = getenv(name);
    if (!v) v = "";
    if (*kept && !strcmp(*kept, v)) return 0;
    free(*kept);
    *kept = strdup(v);
    return 1;
}

static int nodevice(void)
{
    const char *p = getenv("STUB_NODEVICE");
    return p && !strcmp(p, "1");
}

static int split(char *s, const char *sep, char **out, int max)
{
    int n = 0;
    for (char *t = strtok(s, sep); t && n < max; t = strtok(NULL, sep))
        if (*t) out[n++] = t;
    return n;
}

static void windows_take(void)
{
    if (!setting("STUB_WINDOWS", &windows_env)) return;
    free(windows_buf);
    windows_buf = strdup(windows_env);
    nwindows = split(windows_buf, ";", windows, 64);
}

/* ---------- log: one line per call, written at once */
static void logf_(const char *fmt, ...)
{
    char b[2048];
    va_list ap;
    va_start(ap, fmt);
    int n = vsnprintf(b, sizeof b - 1, fmt, ap);
    va_end(ap);
    if (n < 0) return;
    if (n > (int)sizeof b - 2) n = sizeof b - 2;
    b[n++] = '\n';
    pthread_mutex_lock(&mu);
    if (setting("STUB_LOG", &log_path)) {
        if (logfd != 2) close(logfd);
        logfd = *log_path ? open(log_path, O_WRONLY | O_CREAT | O_APPEND, 0644) : 2;
        if (logfd < 0) logfd = 2;
    }
    if (write(logfd, b, n) < 0) { /* nothing to do */ }
    pthread_mutex_unlock(&mu);
}

static void hex(char *out, const unsigned char *p, int n)
{
    for (int i = 0; i < n; i++) sprintf(out + 2 * i, "%02x", p[i]);
    out[2 * n] = 0;
}

static const char *s_(const char *s) { return s ? s : ""; }

/* ---------- time */
static struct timespec deadline_ms(long ms)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    t.tv_sec += ms / 1000;
    t.tv_nsec += (ms % 1000) * 1000000L;
    if (t.tv_nsec >= 1000000000L) { t.tv_sec++; t.tv_nsec -= 1000000000L; }
    return t;
}

static void sleep_ms(long ms)
{
    struct timespec t = { ms / 1000, (ms % 1000) * 1000000L };
    while (nanosleep(&t, &t) < 0 && errno == EINTR) {}
}

/* ---------- handles (caller holds mu) */
static void *h_new(int kind, int manual, int signalled)
{
    for (int i = 0; i < 256; i++)
        if (hs[i].kind == H_FREE) {
            hs[i].kind = kind; hs[i].manual = manual; hs[i].signalled = signalled;
            return (void *)(intptr_t)(HBASE + 4 * i);
        }
    return NULL;
}

static struct hobj *h_get(void *h, int kind)
{
    intptr_t v = (intptr_t)h - HBASE;
    if (v < 0 || v % 4 || v / 4 >= 256) return NULL;
    struct hobj *o = &hs[v / 4];
    if (o->kind == H_FREE || (kind != H_FREE && o->kind != kind)) return NULL;
    return o;
}

/* ---------- report queues (caller holds mu) */
static void q_push(struct queue *q, const unsigned char *r)
{
    if (q->n == QN) { q->head = (q->head + 1) % QN; q->n--; logf_("queue full: oldest report dropped"); }
    memcpy(q->r[(q->head + q->n) % QN], r, 64);
    q->n++;
}

static void q_pop(struct queue *q, unsigned char *r)
{
    memcpy(r, q->r[q->head], 64);
    q->head = (q->head + 1) % QN;
    q->n--;
}

/* ---------- flash (caller holds mu) */
static void flash_load(void)
{
    memset(flash, 0, sizeof flash);          /* a missing file starts as zeroes */
    if (!*flash_path) return;
    FILE *f = fopen(flash_path, "rb");
    if (!f) return;
    size_t n = fread(flash, 1, FLASH_N, f);
    fclose(f);
    (void)n;
}

static void flash_save(void)
{
    if (!*flash_path) return;
    FILE *f = fopen(flash_path, "wb");
    if (!f) { logf_("flash file %s: %s", flash_path, strerror(errno)); return; }
    fwrite(flash, 1, FLASH_N, f);
    fclose(f);
}

/* ---------- frames: 640x480 P5 PGM, maxval <= 255 */
static int pgm_num(FILE *f)
{
    int c, v = 0;
    do {
        c = getc(f);
        if (c == '#') while (c != '\n' && c != EOF) c = getc(f);
    } while (c != EOF && isspace(c));
    if (c == EOF || !isdigit(c)) return -1;
    while (c != EOF && isdigit(c)) { v = v * 10 + (c - '0'); c = getc(f); }
    return v;                                /* the one whitespace after it is consumed */
}

/* Loads the frame that the camera sees now; black when no frames are configured. */
static void frame_load(void)
{
    memset(frame, 0, sizeof frame);
    if (!nframes) return;
    int idx = scans - 1 < 0 ? 0 : scans - 1;
    if (idx >= nframes) idx = nframes - 1;
    const char *p = frame_files[idx];
    FILE *f = fopen(p, "rb");
    if (!f) { logf_("frame %s: %s (black)", p, strerror(errno)); return; }
    int w = -1, h = -1, mx = -1;
    if (getc(f) == 'P' && getc(f) == '5') { w = pgm_num(f); h = pgm_num(f); mx = pgm_num(f); }
    if (w <= 0 || h <= 0 || mx <= 0 || mx > 255) {
        logf_("frame %s: not an 8-bit P5 PGM (black)", p);
        fclose(f);
        return;
    }
    if (w != FW || h != FH) logf_("frame %s: %dx%d, not 640x480", p, w, h);
    unsigned char *row = malloc(w);
    for (int y = 0; y < h && y < FH; y++) {
        if (fread(row, 1, w, f) != (size_t)w) break;
        for (int x = 0; x < w && x < FW; x++) frame[y][x] = (unsigned char)(row[x] * 255 / mx);
    }
    free(row);
    fclose(f);
}

static void queue_block(int x0, int y0)
{
    unsigned char r[64];
    for (int i = 0; i < 80 * 60; i++) {
        int x = x0 + i % 80, y = y0 + i / 80;
        if (i % 60 == 0) { memset(r, 0, 64); r[0] = 4; }
        r[1 + i % 60] = (x < FW && y < FH) ? frame[y][x] : 0;
        if (i % 60 == 59) q_push(&syncq, r);
    }
}

/* The k-th of the 80 reports of the frame shrunk to 80x60 (mean of each 8x8 cell). */
static void preview_report(int k, unsigned char *r)
{
    memset(r, 0, 64);
    r[0] = 4;
    for (int j = 0; j < 60; j++) {
        int i = k * 60 + j, cx = (i % 80) * 8, cy = (i / 80) * 8, sum = 0;
        for (int y = 0; y < 8; y++)
            for (int x = 0; x < 8; x++) sum += frame[cy + y][cx + x];
        r[1 + j] = (unsigned char)(sum / 64);
    }
}

/* ---------- reads (caller holds mu): 0 = nothing for this read */
static int take(int reader, unsigned char *r)
{
    if (!reader && syncq.n) { q_pop(&syncq, r); return 1; }
    if (!reader && mode == MODE_PREVIEW) {
        if (preview_idx == 0) frame_load();
        preview_report(preview_idx, r);
        preview_idx = (preview_idx + 1) % 80;
        return 1;
    }
    if (mode == MODE_TRACK && penq.n) {
        q_pop(&penq, r);
        logf_("ReadFile pen spots=%d by=%s", r[2], reader ? "reader" : "sync");
        pthread_cond_broadcast(&cv);         /* room for the pen thread */
        return 1;
    }
    if (!reader && mode == MODE_TRACK) { memset(r, 0, 64); r[0] = 1; return 1; }
    return 0;
}

/* ---------- pen file, followed like tail -f */
/* Takes a changed STUB_PEN: drops the pen reports not yet handed out; 1 if it changed
 * (caller holds mu). */
static int pen_take(void)
{
    if (!setting("STUB_PEN", &pen_path)) return 0;
    penq.n = 0;
    pen_gen++;
    pthread_cond_broadcast(&cv);
    return 1;
}

/* A line of the file followed for change `gen` of STUB_PEN; dropped once STUB_PEN changed. */
static void pen_line(char *s, int gen)
{
    while (isspace((unsigned char)*s)) s++;
    char *e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
    if (!*s || *s == '#') return;
    if (!strncmp(s, "wait", 4)) {
        long ms = strtol(s + 4, NULL, 10);
        struct timespec dl = deadline_ms(ms > 0 ? ms : 0);
        pthread_mutex_lock(&mu);
        while (gen == pen_gen && pthread_cond_timedwait(&cv, &mu, &dl) != ETIMEDOUT) {}
        pthread_mutex_unlock(&mu);
        return;
    }
    unsigned char r[64] = { 1 };
    if (strcmp(s, "up") != 0) {
        long v[10];
        int n = 0;
        char *p = s, *q;
        while (n < 10) {
            long x = strtol(p, &q, 10);
            if (q == p) break;
            v[n++] = x;
            p = q;
        }
        while (isspace((unsigned char)*p)) p++;
        if (n == 0 || n % 2 || *p) { logf_("pen line ignored: \"%s\"", s); return; }
        r[2] = (unsigned char)(n / 2);
        for (int i = 0; i < n / 2; i++) {
            r[3 + 4 * i] = v[2 * i] & 0xFF;
            r[4 + 4 * i] = (v[2 * i] >> 8) & 0xFF;
            r[5 + 4 * i] = v[2 * i + 1] & 0xFF;
            r[6 + 4 * i] = (v[2 * i + 1] >> 8) & 0xFF;
        }
    }
    pthread_mutex_lock(&mu);
    while (gen == pen_gen && penq.n == QN) pthread_cond_wait(&cv, &mu);
    if (gen == pen_gen) { q_push(&penq, r); pthread_cond_broadcast(&cv); }
    pthread_mutex_unlock(&mu);
}

static void *pen_main(void *arg)
{
    char buf[4096], line[1024], *path = NULL;
    int fd = -1, ll = 0, gen = -1;
    off_t off = 0;
    struct stat st, st2;
    (void)arg;
    for (;;) {
        pthread_mutex_lock(&mu);
        pen_take();
        if (gen != pen_gen) {                                        /* a new file: its start */
            gen = pen_gen;
            free(path);
            path = strdup(pen_path);
            if (fd >= 0) close(fd);
            fd = -1;
        }
        pthread_mutex_unlock(&mu);
        if (fd < 0) {
            if (*path) fd = open(path, O_RDONLY);
            if (fd < 0) { sleep_ms(100); continue; }   /* no file, or not there yet */
            off = 0; ll = 0;
        }
        ssize_t k = read(fd, buf, sizeof buf);
        if (k <= 0) {
            if (fstat(fd, &st) == 0 && st.st_size < off) {          /* truncated */
                lseek(fd, 0, SEEK_SET); off = 0; ll = 0;
            } else if (stat(path, &st2) != 0 || st2.st_ino != st.st_ino || st2.st_dev != st.st_dev) {
                close(fd); fd = -1;                                  /* replaced or removed */
            }
            sleep_ms(50);
            continue;
        }
        off += k;
        for (ssize_t i = 0; i < k; i++) {
            if (buf[i] == '\n') { line[ll] = 0; pen_line(line, gen); ll = 0; }
            else if (ll < (int)sizeof line - 1) line[ll++] = buf[i];
        }
    }
    return NULL;
}

/* ---------- settings of the device, taken at start and again at each SetupDiGetClassDevs
 * (caller holds mu): a change acts as a fresh start of the device */
static void device_take(void)
{
    int changed = pen_take();
    if (setting("STUB_FLASH", &flash_path)) { flash_load(); changed = 1; }
    if (setting("STUB_FRAMES", &frames_env)) {
        free(frames_buf);
        frames_buf = strdup(frames_env);
        nframes = split(frames_buf, ",", frame_files, 64);
        scans = 0;
        changed = 1;
    }
    if (changed) { syncq.n = 0; mode = MODE_IDLE; preview_idx = 0; }
}

/* ---------- start */
__attribute__((constructor)) static void stub_init(void)
{
    pthread_condattr_t ca;
    pthread_condattr_init(&ca);
    pthread_condattr_setclock(&ca, CLOCK_MONOTONIC);
    pthread_cond_init(&cv, &ca);

    pthread_mutex_lock(&mu);
    device_take();
    windows_take();
    logf_("stub start pid=%d device=%s windows=%d frames=%d", (int)getpid(),
          nodevice() ? "none" : "present", nwindows, nframes);
    pthread_mutex_unlock(&mu);

    pthread_t t;
    pthread_attr_t a;
    pthread_attr_init(&a);
    pthread_attr_setdetachstate(&a, PTHREAD_CREATE_DETACHED);
    pthread_create(&t, &a, pen_main, NULL);
}

/* =========================== hid.dll, setupapi.dll =========================== */
EXPORT void HidD_GetHidGuid(unsigned char *guid) { memcpy(guid, HID_GUID, 16); }

EXPORT void *SetupDiGetClassDevs(const void *guid, const char *enumerator, void *hwnd, DWORD flags)
{
    (void)guid; (void)enumerator; (void)hwnd; (void)flags;
    pthread_mutex_lock(&mu);
    device_take();
    void *h = h_new(H_SET, 0, 0);
    pthread_mutex_unlock(&mu);
    return h ? h : (void *)(intptr_t)-1;
}

EXPORT BOOL SetupDiEnumDeviceInterfaces(void *set, void *devinfo, const void *guid, DWORD index,
                                        unsigned char *data)
{
    (void)set; (void)devinfo;
    BOOL ok = !nodevice() && index == 0;
    if (ok && data) {                 /* {int cbSize; GUID InterfaceClassGuid; int Flags; ...} */
        memcpy(data + 4, guid ? guid : HID_GUID, 16);
        int flags = 1;                /* SPINT_ACTIVE */
        memcpy(data + 20, &flags, 4);
    }
    logf_("SetupDiEnumDeviceInterfaces index=%u -> %d", index, ok);
    return ok;
}

EXPORT BOOL SetupDiGetDeviceInterfaceDetail(void *set, void *data, unsigned char *detail, DWORD size,
                                            DWORD *required, void *devinfo)
{
    (void)set; (void)data; (void)devinfo;
    DWORD need = 4 + sizeof DEVPATH;  /* DWORD cbSize, then the NUL-terminated path */
    if (required) *required = need;
    if (nodevice() || !detail || size < need) { errno = 122; return 0; } /* insufficient buffer */
    memcpy(detail + 4, DEVPATH, sizeof DEVPATH);
    return 1;
}

EXPORT BOOL SetupDiDestroyDeviceInfoList(void *set)
{
    pthread_mutex_lock(&mu);
    struct hobj *o = h_get(set, H_SET);
    if (o) o->kind = H_FREE;
    pthread_mutex_unlock(&mu);
    return o != NULL;
}

EXPORT BOOL HidD_GetAttributes(void *h, unsigned char *attr)
{
    pthread_mutex_lock(&mu);
    int ok = h_get(h, H_DEV) != NULL;
    pthread_mutex_unlock(&mu);
    if (!ok || !attr) return 0;
    uint16_t v[3] = { VID, PID, VER }; /* {int Size; ushort VendorID, ProductID, VersionNumber} */
    memcpy(attr + 4, v, 6);
    logf_("HidD_GetAttributes h=%ld -> vid=0x%04x pid=0x%04x ver=0x%04x", (long)(intptr_t)h, VID, PID, VER);
    return 1;
}

static int preparsed = 1;
EXPORT BOOL HidD_GetPreparsedData(void *h, void **pp)
{
    pthread_mutex_lock(&mu);
    int ok = h_get(h, H_DEV) != NULL;
    pthread_mutex_unlock(&mu);
    if (pp) *pp = ok ? &preparsed : NULL;
    return ok;
}

EXPORT BOOL HidD_FreePreparsedData(void *pp) { return pp == &preparsed; }

EXPORT int HidP_GetCaps(void *pp, uint16_t *caps)
{
    if (pp != &preparsed || !caps) return (int)0xC0110001; /* HIDP_STATUS_INVALID_PREPARSED_DATA */
    memset(caps, 0, 32 * sizeof(uint16_t));
    caps[0] = 0x01;                  /* Usage */
    caps[1] = 0xFF00;                /* UsagePage: vendor defined */
    caps[2] = 64;                    /* InputReportByteLength */
    caps[3] = 64;                    /* OutputReportByteLength */
    caps[4] = 0;                     /* FeatureReportByteLength; then 17 reserved */
    caps[22] = 1;                    /* NumberLinkCollectionNodes */
    caps[24] = 1; caps[25] = 1;      /* NumberInputValueCaps, NumberInputDataIndices */
    caps[27] = 1; caps[28] = 1;      /* NumberOutputValueCaps, NumberOutputDataIndices */
    return 0x00110000;               /* HIDP_STATUS_SUCCESS */
}

/* =========================== kernel32.dll =========================== */
EXPORT void *CreateFile(const char *path, DWORD access, DWORD share, void *sa, DWORD disp,
                        DWORD flags, void *tmpl)
{
    (void)share; (void)sa; (void)disp; (void)flags; (void)tmpl;
    void *h = NULL;
    if (!nodevice() && path && !strcasecmp(path, DEVPATH)) {
        pthread_mutex_lock(&mu);
        h = h_new(H_DEV, 0, 0);
        pthread_mutex_unlock(&mu);
    }
    if (!h) h = (void *)(intptr_t)-1;
    logf_("CreateFile path=\"%s\" access=0x%x -> %ld", s_(path), access, (long)(intptr_t)h);
    return h;
}

EXPORT BOOL CloseHandle(void *h)
{
    pthread_mutex_lock(&mu);
    struct hobj *o = h_get(h, H_FREE);
    int kind = o ? o->kind : 0;
    if (o) o->kind = H_FREE;
    pthread_mutex_unlock(&mu);
    if (kind == H_DEV) logf_("CloseHandle h=%ld", (long)(intptr_t)h);
    return o != NULL;
}

struct overlapped { uintptr_t Internal, InternalHigh; DWORD Offset, OffsetHigh; void *hEvent; };

EXPORT BOOL ReadFile(void *h, unsigned char *buf, DWORD n, int *nread, struct overlapped *ov)
{
    unsigned char r[64];
    int got = 0;
    if (nread) *nread = 0;
    pthread_mutex_lock(&mu);
    /* a device that is gone (STUB_NODEVICE=1 set later) answers no read on its open handle */
    if (!h_get(h, H_DEV) || !buf || nodevice()) { pthread_mutex_unlock(&mu); return 0; }
    struct hobj *ev = (ov && ov->hEvent) ? h_get(ov->hEvent, H_EVENT) : NULL;
    int reader = ov && ov->hEvent;   /* reads with an event are the reader thread's */
    if (ev) ev->signalled = 0;
    struct timespec dl = deadline_ms(1000);
    while (!(got = take(reader, r)))
        if (pthread_cond_timedwait(&cv, &mu, &dl) == ETIMEDOUT) { got = take(reader, r); break; }
    if (got) {
        DWORD k = n < 64 ? n : 64;
        memcpy(buf, r, k);
        if (nread) *nread = (int)k;
        if (ov) ov->InternalHigh = k;
        if (ev) { ev->signalled = 1; pthread_cond_broadcast(&cv); }
    }
    pthread_mutex_unlock(&mu);
    return got != 0;
}

EXPORT BOOL WriteFile(void *h, const unsigned char *buf, DWORD n, DWORD *written, void *ov)
{
    (void)ov;
    unsigned char b[64] = { 0 }, ans[64] = { 2 };
    static char hx[2 * 4096 + 1];
    if (written) *written = 0;
    if (!buf) return 0;
    memcpy(b, buf, n < 64 ? n : 64);
    pthread_mutex_lock(&mu);
    if (!h_get(h, H_DEV)) {
        pthread_mutex_unlock(&mu);
        logf_("WriteFile bad handle h=%ld", (long)(intptr_t)h);
        return 0;
    }
    if (b[0] == 4 && b[2] == 255 && (b[8] & 0x80)) {          /* block request */
        int bx = b[7] == 255 ? -1 : b[7], by = (b[8] & 0x7F) == 127 ? -1 : (b[8] & 0x7F);
        int x = bx * 4 + 4, y = by * 4 + 4;
        if (x == 0 && y == 0) scans++;                        /* a new scan: its frame */
        frame_load();
        queue_block(x, y);
        logf_("WriteFile block x=%d y=%d", x, y);
    } else if (b[0] == 4 && b[1] == 128) {
        logf_("WriteFile mode=128 threshold=%d exposure=%d", b[2] | b[3] << 8, b[5]);
    } else if (b[0] == 4) {
        mode = b[1];
        preview_idx = 0;
        logf_("WriteFile mode=%d", b[1]);
    } else if (b[0] == 2) {                                   /* flash command */
        int addr = b[2] | b[3] << 8;
        if (b[1] == 1) {
            for (int i = 0; i < 63; i++) ans[1 + i] = addr + i < FLASH_N ? flash[addr + i] : 0;
            logf_("WriteFile flash read addr=%d", addr);
        } else if (b[1] == 0) {
            for (int i = 0; i < 60 && addr + i < FLASH_N; i++) flash[addr + i] = b[4 + i];
            flash_save();
            hex(hx, b + 4, 60);
            logf_("WriteFile flash write addr=%d bytes=%s", addr, hx);
        } else if (b[1] == 2) {
            logf_("WriteFile flash refresh");
        } else {
            logf_("WriteFile flash cmd=%d addr=%d", b[1], addr);
        }
        q_push(&syncq, ans);
    } else {
        hex(hx, buf, n < 4096 ? n : 4096);
        logf_("WriteFile report=%s", hx);
    }
    pthread_cond_broadcast(&cv);
    pthread_mutex_unlock(&mu);
    if (written) *written = n;
    return 1;
}

EXPORT void *CreateEvent(void *sa, BOOL manual, BOOL initial, const char *name)
{
    (void)sa; (void)name;
    pthread_mutex_lock(&mu);
    void *h = h_new(H_EVENT, manual, initial);
    pthread_mutex_unlock(&mu);
    return h;
}

EXPORT int WaitForSingleObject(void *h, int ms)
{
    int rc = 0;
    pthread_mutex_lock(&mu);
    struct hobj *o = h_get(h, H_FREE);
    if (!o) rc = -1;                                          /* WAIT_FAILED */
    else if (o->kind == H_EVENT) {
        struct timespec dl = deadline_ms(ms < 0 ? 0 : ms);
        while (!o->signalled && rc == 0) {
            if (ms < 0) pthread_cond_wait(&cv, &mu);          /* INFINITE */
            else if (pthread_cond_timedwait(&cv, &mu, &dl) == ETIMEDOUT && !o->signalled) rc = WAIT_TIMEOUT;
        }
        if (rc == 0 && !o->manual) o->signalled = 0;
    }
    pthread_mutex_unlock(&mu);
    return rc;
}

EXPORT BOOL ResetEvent(void *h)
{
    pthread_mutex_lock(&mu);
    struct hobj *o = h_get(h, H_EVENT);
    if (o) o->signalled = 0;
    pthread_mutex_unlock(&mu);
    return o != NULL;
}

/* =========================== user32.dll =========================== */
static intptr_t win_handle(int i) { return 0x10000 + 0x10 * (i + 1); }

/* caller holds mu, and has taken STUB_WINDOWS */
static const char *win_name(intptr_t h, char *tmp)
{
    for (int i = 0; i < nwindows; i++)
        if (win_handle(i) == h) return windows[i];
    if (h == 0) return "";
    sprintf(tmp, "hwnd:%ld", (long)h);                         /* not one of STUB_WINDOWS */
    return tmp;
}

EXPORT void *FindWindow(const char *cls, const char *title)
{
    intptr_t h = 0;
    pthread_mutex_lock(&mu);
    windows_take();
    for (int i = 0; i < nwindows && !h; i++)
        if ((cls && !strcmp(cls, windows[i])) || (title && !strcmp(title, windows[i]))) h = win_handle(i);
    pthread_mutex_unlock(&mu);
    logf_("FindWindow class=\"%s\" title=\"%s\" -> %ld", s_(cls), s_(title), (long)h);
    return (void *)h;
}

struct copydata { void *dwData; int cbData; const char *lpData; };

EXPORT intptr_t SendMessage(void *hwnd, DWORD msg, uintptr_t wparam, intptr_t lparam)
{
    (void)wparam;
    char tmp[32];
    pthread_mutex_lock(&mu);
    windows_take();
    const char *to = win_name((intptr_t)hwnd, tmp);
    const struct copydata *cd = (const struct copydata *)lparam;
    if (msg == 74 && cd) {
        int n = cd->cbData > 0 && cd->lpData ? cd->cbData : 0;
        if (n > 1000) n = 1000;
        logf_("SendMessage to=\"%s\" msg=%u text=\"%.*s\"", to, msg, n, n ? cd->lpData : "");
    } else {
        logf_("SendMessage to=\"%s\" msg=%u", to, msg);
    }
    pthread_mutex_unlock(&mu);
    return 0;
}

struct mouseinput { int dx, dy; DWORD mouseData, dwFlags, time; void *extra; };

EXPORT DWORD SendInput(DWORD n, const unsigned char *inputs, int cb)
{
    /* INPUT {int type; MOUSEINPUT mi} : mi sits at the alignment of a pointer */
    for (DWORD i = 0; inputs && i < n; i++) {
        const unsigned char *p = inputs + (size_t)i * cb;
        int type;
        struct mouseinput mi;
        memcpy(&type, p, 4);
        memcpy(&mi, p + sizeof(void *), sizeof mi);
        logf_("SendInput type=%d flags=0x%x dx=%d dy=%d", type, mi.dwFlags, mi.dx, mi.dy);
    }
    return n;
}

EXPORT void *SetFocus(int hwnd)
{
    char tmp[32];
    pthread_mutex_lock(&mu);
    windows_take();
    logf_("SetFocus hwnd=%d name=\"%s\"", hwnd, win_name(hwnd, tmp));
    pthread_mutex_unlock(&mu);
    return NULL;
}

EXPORT BOOL RegisterHotKey(void *hwnd, int id, unsigned mod, unsigned vk)
{
    (void)hwnd;
    logf_("RegisterHotKey id=%d mod=%u vk=%u", id, mod, vk);
    return 1;
}

EXPORT BOOL UnregisterHotKey(void *hwnd, int id)
{
    (void)hwnd;
    logf_("UnregisterHotKey id=%d", id);
    return 1;
}

/* ANSI entry points: the same functions under their 'A' names */
#define ALIAS(ret, name, args) EXPORT ret name##A args __attribute__((alias(#name)));
ALIAS(void *, FindWindow, (const char *, const char *))
ALIAS(intptr_t, SendMessage, (void *, DWORD, uintptr_t, intptr_t))
ALIAS(void *, CreateFile, (const char *, DWORD, DWORD, void *, DWORD, DWORD, void *))
ALIAS(void *, CreateEvent, (void *, BOOL, BOOL, const char *))
ALIAS(void *, SetupDiGetClassDevs, (const void *, const char *, void *, DWORD))
ALIAS(BOOL, SetupDiGetDeviceInterfaceDetail, (void *, void *, unsigned char *, DWORD, DWORD *, void *))
