/*
 * Stand-in for the label printer's native library, libidlprinter.so, which Backend.cs loads
 * from /system/usr/lib. The printer, its renderer, its display and its keypad are devices that
 * are not on these machines. This stand-in keeps the configuration in a table for the life of
 * the process, draws image buffers with cairo and barcodes with zint, "prints" a label by writing
 * the selected image buffer to a PNG file, and shows the display as lines on standard error.
 * idlStubPressKey and idlStubClick are its own: they queue a key press or a click on the display.
 */
#define _POSIX_C_SOURCE 200809L
#include <cairo.h>
#include <zint.h>
#include <dirent.h>
#include <errno.h>
#include <math.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>

#define IDL_OK 0
#define IDL_FAIL 1 /* every failure; idlGetErrorString tells what failed */
#define PI 3.14159265358979323846

/* Status.cs */
#define STATUS_GENERAL_ERROR (-1)
#define STATUS_NO_ERROR 0
#define STATUS_TESTFEED_NOT_DONE 8

/* ERRORS */

static char last_error[256];

static int fail(const char *format, ...)
{
    char message[sizeof last_error];
    va_list args;
    va_start(args, format);
    vsnprintf(message, sizeof message, format, args);
    va_end(args);
    strcpy(last_error, message);
    return IDL_FAIL;
}

int idlGetErrorString(int errorcode, char *errorstring, int maxlength)
{
    if (errorcode == IDL_FAIL)
        snprintf(errorstring, maxlength, "%s", last_error);
    else
        snprintf(errorstring, maxlength, "error code %d", errorcode);
    return IDL_OK;
}

/* CONFIGURATION */

static const char *const media_types[] = {
    "Media With Gaps", "Black Mark", "Continuous Fix Len", "Continuous Var Len", NULL };
static const char *const print_methods[] = { "No Ribbon (DT)", "Ribbon (TTR)", NULL };

struct parameter {
    const char *name;
    char value[100];
    const char *const *choices; /* NULL: the value is a whole number */
};

static struct parameter parameters[] = {
    { "Printing,Media,Print Area,Media Width", "800", NULL },
    { "Printing,Media,Print Area,Media Length", "1200", NULL },
    { "Printing,Media,Print Area,Media Margin (X)", "0", NULL },
    { "Printing,Media,Media Type", "Media With Gaps", media_types },
    { "Printing,Media,Print Method", "No Ribbon (DT)", print_methods },
    { "Printing,Print Quality,Print Speed", "100", NULL },
    { "Printing,Media,Start Adjust", "0", NULL },
    { "Printing,Media,Stop Adjust", "0", NULL },
};
#define PARAMETER_COUNT (int)(sizeof parameters / sizeof parameters[0])

static struct parameter *find_parameter(const char *name)
{
    for (int i = 0; name != NULL && i < PARAMETER_COUNT; i++)
        if (strcmp(parameters[i].name, name) == 0)
            return &parameters[i];
    return NULL;
}

static int is_whole_number(const char *text)
{
    if (*text == '-' || *text == '+')
        text++;
    if (*text == '\0')
        return 0;
    for (; *text != '\0'; text++)
        if (*text < '0' || *text > '9')
            return 0;
    return 1;
}

static int parameter_int(const char *name)
{
    return atoi(find_parameter(name)->value);
}

int idlCfgInit(void) { return IDL_OK; }
int idlCfgCleanup(void) { return IDL_OK; }

int idlCfgGet(const char *parameter, char *value, int maxlength)
{
    struct parameter *p = find_parameter(parameter);
    if (p == NULL)
        return fail("unknown parameter '%s'", parameter ? parameter : "");
    snprintf(value, maxlength, "%s", p->value);
    return IDL_OK;
}

int idlCfgSet(const char *parameter, const char *value)
{
    struct parameter *p = find_parameter(parameter);
    if (p == NULL)
        return fail("unknown parameter '%s'", parameter ? parameter : "");
    if (value == NULL || strlen(value) >= sizeof p->value)
        return fail("value too long for '%s'", parameter);
    if (p->choices == NULL && !is_whole_number(value))
        return fail("'%s' takes a whole number, not '%s'", parameter, value);
    if (p->choices != NULL) {
        int i = 0;
        while (p->choices[i] != NULL && strcmp(p->choices[i], value) != 0)
            i++;
        if (p->choices[i] == NULL)
            return fail("'%s' is no value of '%s'", value, parameter);
    }
    strcpy(p->value, value);
    return IDL_OK;
}

/* Whether the parameter is the one named prefix or beneath it; every parameter is, for NULL. */
static int is_beneath(const char *name, const char *prefix)
{
    size_t n = prefix ? strlen(prefix) : 0;
    return !prefix || strcmp(name, prefix) == 0 || (strncmp(name, prefix, n) == 0 && name[n] == ',');
}

/* Writes a name=value line for each parameter beneath prefix. */
static int export_parameters(const char *filename, const char *prefix)
{
    int matches = 0;
    for (int i = 0; i < PARAMETER_COUNT; i++)
        matches += is_beneath(parameters[i].name, prefix);
    if (matches == 0)
        return fail("unknown parameter '%s'", prefix);
    FILE *file = filename ? fopen(filename, "w") : NULL;
    if (file == NULL)
        return fail("cannot write '%s': %s", filename ? filename : "", strerror(errno));
    for (int i = 0; i < PARAMETER_COUNT; i++)
        if (is_beneath(parameters[i].name, prefix))
            fprintf(file, "%s=%s\n", parameters[i].name, parameters[i].value);
    if (fclose(file) != 0)
        return fail("cannot write '%s': %s", filename, strerror(errno));
    return IDL_OK;
}

int idlCfgExportAll(const char *filename) { return export_parameters(filename, NULL); }

int idlCfgExport(const char *filename, const char *param)
{
    return export_parameters(filename, param ? param : "");
}

int idlCfgImport(const char *filename)
{
    FILE *file = filename ? fopen(filename, "r") : NULL;
    if (file == NULL)
        return fail("cannot read '%s': %s", filename ? filename : "", strerror(errno));
    char line[512];
    int number = 0, result = IDL_OK;
    while (result == IDL_OK && fgets(line, sizeof line, file) != NULL) {
        number++;
        line[strcspn(line, "\r\n")] = '\0';
        if (line[0] == '\0')
            continue;
        char *equals = strchr(line, '=');
        if (equals == NULL) {
            result = fail("'%s', line %d: no name=value", filename, number);
            continue;
        }
        *equals = '\0';
        if (idlCfgSet(line, equals + 1) != IDL_OK) {
            char reason[sizeof last_error];
            strcpy(reason, last_error);
            result = fail("'%s', line %d: %s", filename, number, reason);
        }
    }
    fclose(file);
    return result;
}

/* IMAGE BUFFERS AND DRAWING */

#define MAX_BUFFERS 64
#define DOTS_PER_POINT (8 * 25.4 / 72) /* 8 dots per millimetre */
#define MODULE_DOTS 2                  /* width of a barcode's narrowest bar */

struct image_buffer {
    cairo_surface_t *surface; /* NULL: the id is free */
    int width, height, leftmargin;
};

static struct image_buffer buffers[MAX_BUFFERS];
static int selected_buffer = -1;

static int position_x, position_y, alignment = 1, direction, width_mag = 1, height_mag = 1;
static int clipping;
static int text_encoding = 1, text_size = 12, text_slant, text_ratio = 100;
static char text_font[128] = "Sans";
static int barcode_symbology = -1, barcode_height = 100, barcode_ratio = 3;
static char barcode_type[32], barcode_font[128];

static struct image_buffer *find_buffer(int id)
{
    if (id < 0 || id >= MAX_BUFFERS || buffers[id].surface == NULL)
        return NULL;
    return &buffers[id];
}

static void clear_surface(cairo_surface_t *surface)
{
    cairo_t *cr = cairo_create(surface);
    cairo_set_source_rgb(cr, 1, 1, 1);
    cairo_paint(cr);
    cairo_destroy(cr);
}

int idlNewImageBuffer(int width, int height, int leftmargin)
{
    if (width < 1 || height < 1) {
        fail("image buffer of %d x %d dots", width, height);
        return -1;
    }
    for (int id = 0; id < MAX_BUFFERS; id++)
        if (buffers[id].surface == NULL) {
            cairo_surface_t *surface = cairo_image_surface_create(CAIRO_FORMAT_RGB24, width, height);
            if (cairo_surface_status(surface) != CAIRO_STATUS_SUCCESS) {
                fail("image buffer: %s", cairo_status_to_string(cairo_surface_status(surface)));
                cairo_surface_destroy(surface);
                return -1;
            }
            clear_surface(surface);
            buffers[id] = (struct image_buffer){ surface, width, height, leftmargin };
            return id;
        }
    fail("no free image buffer (at most %d)", MAX_BUFFERS);
    return -1;
}

int idlFreeImageBuffer(int id)
{
    struct image_buffer *buffer = find_buffer(id);
    if (buffer == NULL)
        return fail("unknown image buffer %d", id);
    cairo_surface_destroy(buffer->surface);
    buffer->surface = NULL;
    if (selected_buffer == id)
        selected_buffer = -1;
    return IDL_OK;
}

int idlClearImageBuffer(int id)
{
    struct image_buffer *buffer = find_buffer(id);
    if (buffer == NULL)
        return fail("unknown image buffer %d", id);
    clear_surface(buffer->surface);
    return IDL_OK;
}

int idlSelectImageBuffer(int id)
{
    if (find_buffer(id) == NULL)
        return fail("unknown image buffer %d", id);
    selected_buffer = id;
    return IDL_OK;
}

int idlSetPrintPosition(int x, int y)
{
    position_x = x;
    position_y = y;
    return IDL_OK;
}

int idlSetAlignment(int align)
{
    if (align < 1 || align > 9)
        return fail("alignment %d is not 1 to 9", align);
    alignment = align;
    return IDL_OK;
}

int idlSetDirection(int dir)
{
    if (dir != 0 && dir != 90 && dir != 180 && dir != 270)
        return fail("direction %d is not 0, 90, 180 or 270", dir);
    direction = dir;
    return IDL_OK;
}

int idlSetMagnification(int widthmag, int heightmag)
{
    if (widthmag < 1 || heightmag < 1)
        return fail("magnification %d x %d is not 1 or more", widthmag, heightmag);
    width_mag = widthmag;
    height_mag = heightmag;
    return IDL_OK;
}

int idlSetClipping(int flag)
{
    if (flag != 0 && flag != 1)
        return fail("clipping flag %d is not 0 or 1", flag);
    clipping = flag;
    return IDL_OK;
}

/* Fails unless the buffer holds each of the count points (device coordinates), or clipping is on. */
static int check_inside(struct image_buffer *buffer, const double *points, int count, const char *what)
{
    for (int i = 0; !clipping && i < count; i++) {
        double x = points[2 * i], y = points[2 * i + 1];
        if (x < -1e-6 || y < -1e-6 || x > buffer->width + 1e-6 || y > buffer->height + 1e-6)
            return fail("%s reaches outside the %d x %d image buffer", what, buffer->width, buffer->height);
    }
    return IDL_OK;
}

/*
 * Opens a drawing context on the selected buffer for an object of width x height dots, drawn in
 * its own coordinates (origin at its top left, y downward). The point given by the alignment lies
 * on the print position; the object is turned about it by the direction and scaled by the
 * magnification. Buffer coordinates have y upward from the bottom edge and x from the left margin.
 */
static int begin_object(double width, double height, const char *what, cairo_t **out)
{
    struct image_buffer *buffer = find_buffer(selected_buffer);
    if (buffer == NULL)
        return fail("no image buffer selected for %s", what);
    int column = (alignment - 1) % 3, row = (alignment - 1) / 3;
    cairo_matrix_t m;
    cairo_matrix_init_translate(&m, buffer->leftmargin + position_x, buffer->height - position_y);
    cairo_matrix_rotate(&m, -direction * PI / 180);
    cairo_matrix_scale(&m, width_mag, height_mag);
    cairo_matrix_translate(&m, -column * width / 2, row * height / 2 - height);
    double corners[8] = { 0, 0, width, 0, 0, height, width, height };
    for (int i = 0; i < 4; i++)
        cairo_matrix_transform_point(&m, &corners[2 * i], &corners[2 * i + 1]);
    if (check_inside(buffer, corners, 4, what) != IDL_OK)
        return IDL_FAIL;
    *out = cairo_create(buffer->surface);
    cairo_set_matrix(*out, &m);
    cairo_set_source_rgb(*out, 0, 0, 0);
    return IDL_OK;
}

int idlRenderBox(int width, int height, int linewidth)
{
    cairo_t *cr;
    if (width < 1 || height < 1 || linewidth < 1)
        return fail("box of %d x %d dots with line width %d", width, height, linewidth);
    if (begin_object(width, height, "box", &cr) != IDL_OK)
        return IDL_FAIL;
    if (2 * linewidth >= width || 2 * linewidth >= height) {
        cairo_rectangle(cr, 0, 0, width, height);
        cairo_fill(cr);
    } else {
        cairo_rectangle(cr, linewidth / 2.0, linewidth / 2.0, width - linewidth, height - linewidth);
        cairo_set_line_width(cr, linewidth);
        cairo_stroke(cr);
    }
    cairo_destroy(cr);
    return IDL_OK;
}

int idlRenderLine(int x1, int y1, int x2, int y2, int linewidth)
{
    struct image_buffer *buffer = find_buffer(selected_buffer);
    if (buffer == NULL)
        return fail("no image buffer selected for line");
    if (linewidth < 1)
        return fail("line width %d", linewidth);
    double ax = buffer->leftmargin + x1, ay = buffer->height - y1;
    double bx = buffer->leftmargin + x2, by = buffer->height - y2;
    double length = hypot(bx - ax, by - ay);
    double nx = length > 0 ? (ay - by) / length * linewidth / 2 : 0;
    double ny = length > 0 ? (bx - ax) / length * linewidth / 2 : 0;
    double corners[8] = { ax + nx, ay + ny, ax - nx, ay - ny, bx + nx, by + ny, bx - nx, by - ny };
    if (check_inside(buffer, corners, 4, "line") != IDL_OK)
        return IDL_FAIL;
    cairo_t *cr = cairo_create(buffer->surface);
    cairo_set_source_rgb(cr, 0, 0, 0);
    cairo_set_line_width(cr, linewidth);
    cairo_move_to(cr, ax, ay);
    cairo_line_to(cr, bx, by);
    cairo_stroke(cr);
    cairo_destroy(cr);
    return IDL_OK;
}

/* Bytes of UTF-8 text that hold its first length UTF-16 units, as the C# callers count them. */
static size_t utf8_bytes(const char *text, int length)
{
    size_t i = 0;
    for (int units = 0; text[i] != '\0' && units < length; ) {
        unsigned char lead = (unsigned char)text[i];
        units += lead >= 0xf0 ? 2 : 1;
        i++;
        while (((unsigned char)text[i] & 0xc0) == 0x80)
            i++;
    }
    return i;
}

int idlSetTextCharEncoding(int encodingId)
{
    if (encodingId != 1 && encodingId != 2)
        return fail("character encoding %d is not 1 or 2", encodingId);
    text_encoding = encodingId;
    return IDL_OK;
}

int idlSetTextFont(const char *name)
{
    if (name == NULL || name[0] == '\0' || strlen(name) >= sizeof text_font)
        return fail("font name '%s'", name ? name : "");
    strcpy(text_font, name);
    return IDL_OK;
}

int idlSetTextSize(int points)
{
    if (points < 1)
        return fail("text size %d points", points);
    text_size = points;
    return IDL_OK;
}

int idlSetTextSlant(int slant)
{
    if (slant <= -90 || slant >= 90)
        return fail("text slant %d is not between -90 and 90 degrees", slant);
    text_slant = slant;
    return IDL_OK;
}

int idlSetTextSizeRatio(int widthEnlargement)
{
    if (widthEnlargement < 1)
        return fail("text width ratio %d%%", widthEnlargement);
    text_ratio = widthEnlargement;
    return IDL_OK;
}

/* Sets the text font, size in dots, width ratio and slant of a drawing context. */
static void set_font(cairo_t *cr, const char *font, double size, int ratio, int slant)
{
    cairo_matrix_t font_matrix;
    cairo_select_font_face(cr, font, CAIRO_FONT_SLANT_NORMAL, CAIRO_FONT_WEIGHT_NORMAL);
    cairo_matrix_init(&font_matrix, size * ratio / 100, 0, -tan(slant * PI / 180) * size, size, 0, 0);
    cairo_set_font_matrix(cr, &font_matrix);
}

int idlRenderText(const char *data, int length)
{
    struct image_buffer *buffer = find_buffer(selected_buffer);
    if (buffer == NULL)
        return fail("no image buffer selected for text");
    if (data == NULL || length < 0)
        return fail("text of length %d", length);
    size_t bytes = utf8_bytes(data, length);
    char *text = malloc(bytes + 1);
    memcpy(text, data, bytes);
    text[bytes] = '\0';

    cairo_t *measure = cairo_create(buffer->surface), *cr = NULL;
    set_font(measure, text_font, text_size * DOTS_PER_POINT, text_ratio, text_slant);
    cairo_font_extents_t font;
    cairo_text_extents_t extents;
    cairo_font_extents(measure, &font);
    cairo_text_extents(measure, text, &extents);
    cairo_destroy(measure);

    int result = begin_object(extents.x_advance, font.ascent + font.descent, "text", &cr);
    if (result == IDL_OK) {
        set_font(cr, text_font, text_size * DOTS_PER_POINT, text_ratio, text_slant);
        cairo_move_to(cr, 0, font.ascent);
        cairo_show_text(cr, text);
        cairo_destroy(cr);
    }
    free(text);
    return result;
}

static const struct { const char *name; int symbology; } barcode_types[] = {
    { "CODE39", BARCODE_CODE39 }, { "CODE128", BARCODE_CODE128 },
    { "MSI", BARCODE_MSI_PLESSEY }, { "QRCODE", BARCODE_QRCODE },
};

int idlSelectBarcode(const char *type)
{
    for (size_t i = 0; type != NULL && i < sizeof barcode_types / sizeof barcode_types[0]; i++)
        if (strcmp(barcode_types[i].name, type) == 0) {
            barcode_symbology = barcode_types[i].symbology;
            strcpy(barcode_type, type);
            return IDL_OK;
        }
    return fail("unknown barcode type '%s'", type ? type : "");
}

int idlSetBarcodeHeight(int height)
{
    if (height < 1)
        return fail("barcode height %d dots", height);
    barcode_height = height;
    return IDL_OK;
}

int idlSetBarcodeRatio(int ratio)
{
    barcode_ratio = ratio;
    return IDL_OK;
}

int idlSetBarcodeFont(const char *name)
{
    if (name == NULL || strlen(name) >= sizeof barcode_font)
        return fail("barcode font name '%s'", name ? name : "");
    strcpy(barcode_font, name);
    return IDL_OK;
}

int idlRenderBarcode(const char *data, int length)
{
    if (barcode_symbology < 0)
        return fail("no barcode type selected");
    if (data == NULL || length < 0)
        return fail("barcode data of length %d", length);
    struct zint_symbol *symbol = ZBarcode_Create();
    symbol->symbology = barcode_symbology;
    symbol->height = (float)barcode_height / MODULE_DOTS;
    symbol->scale = MODULE_DOTS / 2.0f; /* zint's vectors have 2 units a module at scale 1 */
    symbol->show_hrt = barcode_font[0] != '\0';
    int error = ZBarcode_Encode(symbol, (const unsigned char *)data, (int)utf8_bytes(data, length));
    if (error < ZINT_ERROR)
        error = ZBarcode_Buffer_Vector(symbol, 0);
    if (error >= ZINT_ERROR) {
        fail("%s barcode '%s': %s", barcode_type, data, symbol->errtxt);
        ZBarcode_Delete(symbol);
        return IDL_FAIL;
    }
    cairo_t *cr;
    struct zint_vector *vector = symbol->vector;
    int result = begin_object(vector->width, vector->height, "barcode", &cr);
    if (result == IDL_OK) {
        for (struct zint_vector_rect *bar = vector->rectangles; bar != NULL; bar = bar->next)
            cairo_rectangle(cr, bar->x, bar->y, bar->width, bar->height);
        cairo_fill(cr);
        for (struct zint_vector_string *line = vector->strings; line != NULL; line = line->next) {
            cairo_text_extents_t extents;
            set_font(cr, barcode_font, line->fsize, 100, 0);
            cairo_text_extents(cr, (const char *)line->text, &extents);
            double shift = line->halign == 1 ? 0 : line->halign == 2 ? extents.x_advance : extents.x_advance / 2;
            cairo_move_to(cr, line->x - shift, line->y);
            cairo_show_text(cr, (const char *)line->text);
        }
        cairo_destroy(cr);
    }
    ZBarcode_Delete(symbol);
    return result;
}

/* XBM: one bit a dot, set for a dark dot, the lowest bit leftmost. */
static int write_xbm(cairo_surface_t *surface, const char *filename)
{
    FILE *file = fopen(filename, "w");
    if (file == NULL)
        return fail("cannot write '%s': %s", filename, strerror(errno));
    int width = cairo_image_surface_get_width(surface), height = cairo_image_surface_get_height(surface);
    int stride = cairo_image_surface_get_stride(surface), count = 0;
    unsigned char *data = cairo_image_surface_get_data(surface);
    fprintf(file, "#define image_width %d\n#define image_height %d\nstatic unsigned char image_bits[] = {",
        width, height);
    for (int y = 0; y < height; y++)
        for (int x0 = 0; x0 < width; x0 += 8) {
            int bits = 0;
            for (int x = x0; x < x0 + 8 && x < width; x++) {
                uint32_t dot = *(uint32_t *)(data + y * stride + 4 * x);
                int luminance = (((dot >> 16) & 0xff) * 3 + ((dot >> 8) & 0xff) * 6 + (dot & 0xff)) / 10;
                if (luminance < 128)
                    bits |= 1 << (x - x0);
            }
            fprintf(file, "%s%s0x%02x", count > 0 ? "," : "", count % 12 ? " " : "\n   ", bits);
            count++;
        }
    fprintf(file, " };\n");
    if (fclose(file) != 0)
        return fail("cannot write '%s': %s", filename, strerror(errno));
    return IDL_OK;
}

static int write_png(cairo_surface_t *surface, const char *filename)
{
    cairo_status_t status = cairo_surface_write_to_png(surface, filename);
    if (status != CAIRO_STATUS_SUCCESS)
        return fail("cannot write '%s': %s", filename, cairo_status_to_string(status));
    return IDL_OK;
}

int idlExportImageBuffer(int id, const char *filename)
{
    struct image_buffer *buffer = find_buffer(id);
    if (buffer == NULL)
        return fail("unknown image buffer %d", id);
    const char *extension = filename ? strrchr(filename, '.') : NULL;
    cairo_surface_flush(buffer->surface);
    if (extension != NULL && strcmp(extension, ".png") == 0)
        return write_png(buffer->surface, filename);
    if (extension != NULL && strcmp(extension, ".xbm") == 0)
        return write_xbm(buffer->surface, filename);
    return fail("'%s' is neither .png nor .xbm", filename ? filename : "");
}

/* PRINT CONTROL */

static int detection_mode = 1, print_method = 1, print_speed = 100, start_adjust, stop_adjust;
static int test_feed_done;

int idlInitPrintControl(void)
{
    test_feed_done = 0;
    return IDL_OK;
}

int idlCleanupPrintControl(void) { return IDL_OK; }

int idlSetDetectionMode(int mode)
{
    if (mode < 1 || mode > 5)
        return fail("detection mode %d is not 1 to 5", mode);
    detection_mode = mode;
    test_feed_done = 0;
    return IDL_OK;
}

int idlSetPrintMethod(int method)
{
    if (method != 1 && method != 2)
        return fail("print method %d is not 1 or 2", method);
    print_method = method;
    return IDL_OK;
}

int idlSetPrintSpeed(int speed) { print_speed = speed; return IDL_OK; }
int idlSetStartAdjust(int dots) { start_adjust = dots; return IDL_OK; }
int idlSetStopAdjust(int dots) { stop_adjust = dots; return IDL_OK; }

int idlTestFeed(int leakyflag)
{
    (void)leakyflag;
    test_feed_done = 1;
    return STATUS_NO_ERROR;
}

/* Names the next label file in the output folder, made if missing, in path. */
static int next_label_path(char *path, size_t size)
{
    const char *folder = getenv("IDLPRINTER_OUT");
    if (folder == NULL || folder[0] == '\0')
        folder = "/tmp/idlprinter";
    snprintf(path, size, "%s", folder);
    for (char *slash = path + 1; ; slash++)
        if (*slash == '/' || *slash == '\0') {
            char end = *slash;
            *slash = '\0';
            if (mkdir(path, 0777) != 0 && errno != EEXIST)
                return fail("cannot make '%s': %s", path, strerror(errno));
            *slash = end;
            if (end == '\0')
                break;
        }
    DIR *dir = opendir(folder);
    if (dir == NULL)
        return fail("cannot read '%s': %s", folder, strerror(errno));
    int last = 0, number;
    char end;
    for (struct dirent *entry; (entry = readdir(dir)) != NULL; )
        if (sscanf(entry->d_name, "label-%d.pn%c", &number, &end) == 2 && end == 'g' && number > last)
            last = number;
    closedir(dir);
    snprintf(path, size, "%s/label-%04d.png", folder, last + 1);
    return IDL_OK;
}

static int print_label(cairo_surface_t *surface)
{
    char path[4096];
    if (next_label_path(path, sizeof path) != IDL_OK || write_png(surface, path) != IDL_OK) {
        fprintf(stderr, "idlprinter: label not printed: %s\n", last_error);
        return STATUS_GENERAL_ERROR;
    }
    fprintf(stderr, "idlprinter: printed %s\n", path);
    return STATUS_NO_ERROR;
}

int idlPrintFeed(int copies)
{
    if (!test_feed_done)
        return STATUS_TESTFEED_NOT_DONE;
    struct image_buffer *buffer = find_buffer(selected_buffer);
    if (buffer == NULL)
        return STATUS_GENERAL_ERROR;
    cairo_surface_flush(buffer->surface);
    for (int copy = 0; copy < copies; copy++)
        if (print_label(buffer->surface) != STATUS_NO_ERROR)
            return STATUS_GENERAL_ERROR;
    return STATUS_NO_ERROR;
}

static const char *const test_label_names[] = {
    "All Test Labels", "Print Configuration", "Print Quality Chess", "Print Quality Diamond",
    "Print Quality Pitch", "Print Quality Pyramid", "Print Quality Rules", "Print Quality Barcode",
    "Resident Fonts", "Resident Barcodes", "Print Information", "System Information",
    "Hardware Installed", "Hardware RFID", "Hardware Bluetooth", "Hardware Wifi",
    "Hardware Ethernet", "Hardware Serial" };
static const char *const detection_mode_names[] = {
    "", "Label With Gaps", "Ticket With Marks", "Ticket With Gaps", "Fixed Length Strip",
    "Variable Length Strip" };

int idlPrintTestLabel(int testlabel)
{
    if (testlabel < 0 || testlabel > 17)
        return STATUS_GENERAL_ERROR;
    int width = parameter_int("Printing,Media,Print Area,Media Width");
    int height = parameter_int("Printing,Media,Print Area,Media Length");
    cairo_surface_t *surface = cairo_image_surface_create(CAIRO_FORMAT_RGB24, width, height);
    if (cairo_surface_status(surface) != CAIRO_STATUS_SUCCESS) {
        cairo_surface_destroy(surface);
        return STATUS_GENERAL_ERROR;
    }
    clear_surface(surface);
    char lines[6][100];
    snprintf(lines[0], sizeof lines[0], "Test label: %s", test_label_names[testlabel]);
    snprintf(lines[1], sizeof lines[1], "Print method: %s", print_methods[print_method - 1]);
    snprintf(lines[2], sizeof lines[2], "Print speed: %d", print_speed);
    snprintf(lines[3], sizeof lines[3], "Detection mode: %s", detection_mode_names[detection_mode]);
    snprintf(lines[4], sizeof lines[4], "Start adjust: %d dots", start_adjust);
    snprintf(lines[5], sizeof lines[5], "Stop adjust: %d dots", stop_adjust);
    cairo_t *cr = cairo_create(surface);
    cairo_set_source_rgb(cr, 0, 0, 0);
    set_font(cr, "Sans", 12 * DOTS_PER_POINT, 100, 0);
    for (int i = 0; i < 6; i++) {
        cairo_move_to(cr, 20, 60 + 50 * i);
        cairo_show_text(cr, lines[i]);
    }
    cairo_destroy(cr);
    int status = print_label(surface);
    cairo_surface_destroy(surface);
    return status;
}

int idlFormFeed(int length)
{
    fprintf(stderr, "idlprinter: form feed, media moved %d dots\n", length);
    return STATUS_NO_ERROR;
}

int idlCleanFeed(int length)
{
    fprintf(stderr, "idlprinter: clean feed, media moved %d dots and print head cleaned\n", length);
    return STATUS_NO_ERROR;
}

/* DISPLAY AND KEYPAD */

typedef void (*click_callback)(void *data, void *evas, void *evas_object, void *ev);
typedef int (*timer_callback)(void *data);
typedef void (*button_callback)(int keycode);

#define MAX_OBJECTS 256
#define MAX_TIMERS 64
#define MAX_QUEUED 64

struct display_object {
    int used, shown, is_image, x, y, xs, ys, layer, font_size;
    unsigned int color;
    char *text, *font, *file;
    click_callback click;
};

struct timer {
    int interval;
    timer_callback callback; /* NULL: the id is free */
    struct timespec last;
};

static struct display_object objects[MAX_OBJECTS + 1]; /* ids count from 1 */
static struct timer timers[MAX_TIMERS + 1];
static button_callback button;
static int queued_keys[MAX_QUEUED], queued_clicks[MAX_QUEUED], key_count, click_count;
static int display_changed;

int idlInitUI(void) { return IDL_OK; }
int idlCleanupUI(int restartNormalUI) { (void)restartNormalUI; return IDL_OK; }
int idlInitUICanvas(void) { return IDL_OK; }
int idlCleanupUICanvas(void) { return IDL_OK; }
int idlInitUIKeypad(void) { return IDL_OK; }
int idlCleanupUIKeypad(void) { return IDL_OK; }

static struct display_object *find_object(int id)
{
    if (id < 1 || id > MAX_OBJECTS || !objects[id].used)
        return NULL;
    return &objects[id];
}

static char *copy_text(char *old, const char *text)
{
    free(old);
    return strdup(text ? text : "");
}

static int create_object(int x, int y, int xs, int ys, int layer)
{
    for (int id = 1; id <= MAX_OBJECTS; id++)
        if (!objects[id].used) {
            objects[id] = (struct display_object){ .used = 1, .x = x, .y = y, .xs = xs, .ys = ys, .layer = layer };
            return id;
        }
    fail("no free display object (at most %d)", MAX_OBJECTS);
    return -1;
}

int idlUICreateTextObject(int x, int y, int xs, int ys, int layer, const char *text,
    const char *fontName, int fontSize, unsigned int rgbaColor)
{
    int id = create_object(x, y, xs, ys, layer);
    if (id > 0) {
        objects[id].text = copy_text(NULL, text);
        objects[id].font = copy_text(NULL, fontName);
        objects[id].font_size = fontSize;
        objects[id].color = rgbaColor;
    }
    return id;
}

int idlUICreateImageObject(int x, int y, int xs, int ys, int layer, const char *filepath)
{
    int id = create_object(x, y, xs, ys, layer);
    if (id > 0) {
        objects[id].is_image = 1;
        objects[id].file = copy_text(NULL, filepath);
    }
    return id;
}

int idlUIUpdateTextProperties(int objectId, const char *text, const char *fontName, int fontSize,
    unsigned int rgbaColor)
{
    struct display_object *o = find_object(objectId);
    if (o == NULL || o->is_image)
        return fail("no text object %d on the display", objectId);
    o->text = copy_text(o->text, text);
    o->font = copy_text(o->font, fontName);
    o->font_size = fontSize;
    o->color = rgbaColor;
    display_changed |= o->shown;
    return IDL_OK;
}

int idlUIUpdateImageProperties(int objectId, const char *filepath)
{
    struct display_object *o = find_object(objectId);
    if (o == NULL || !o->is_image)
        return fail("no image object %d on the display", objectId);
    o->file = copy_text(o->file, filepath);
    display_changed |= o->shown;
    return IDL_OK;
}

int idlUIUpdateGeometry(int objectId, int x, int y, int xs, int ys)
{
    struct display_object *o = find_object(objectId);
    if (o == NULL)
        return fail("no display object %d", objectId);
    o->x = x;
    o->y = y;
    o->xs = xs;
    o->ys = ys;
    display_changed |= o->shown;
    return IDL_OK;
}

int idlUIUpdateLayer(int objectId, int layer)
{
    struct display_object *o = find_object(objectId);
    if (o == NULL)
        return fail("no display object %d", objectId);
    o->layer = layer;
    display_changed |= o->shown;
    return IDL_OK;
}

static int set_shown(int objectId, int shown)
{
    struct display_object *o = find_object(objectId);
    if (o == NULL)
        return fail("no display object %d", objectId);
    display_changed |= o->shown != shown;
    o->shown = shown;
    return IDL_OK;
}

int idlUIShowObject(int objectId) { return set_shown(objectId, 1); }
int idlUIHideObject(int objectId) { return set_shown(objectId, 0); }

int idlUIRemoveObject(int objectId)
{
    struct display_object *o = find_object(objectId);
    if (o == NULL)
        return fail("no display object %d", objectId);
    display_changed |= o->shown;
    free(o->text);
    free(o->font);
    free(o->file);
    *o = (struct display_object){ 0 };
    return IDL_OK;
}

int idlUIRegisterCallbackClick(int objectId, click_callback callback)
{
    struct display_object *o = find_object(objectId);
    if (o == NULL)
        return fail("no display object %d", objectId);
    o->click = callback;
    return IDL_OK;
}

/* The callback is not compared: callers hand in a new pointer for the same handler. */
int idlUIUnregisterCallbackClick(int objectId, click_callback callback)
{
    (void)callback;
    struct display_object *o = find_object(objectId);
    if (o == NULL)
        return fail("no display object %d", objectId);
    o->click = NULL;
    return IDL_OK;
}

int idlUIRegisterCallbackTimer(int msInterval, timer_callback callback)
{
    if (msInterval < 0 || callback == NULL) {
        fail("timer of %d ms", msInterval);
        return -1;
    }
    for (int id = 1; id <= MAX_TIMERS; id++)
        if (timers[id].callback == NULL) {
            timers[id].interval = msInterval;
            timers[id].callback = callback;
            clock_gettime(CLOCK_MONOTONIC, &timers[id].last);
            return id;
        }
    fail("no free timer (at most %d)", MAX_TIMERS);
    return -1;
}

int idlUIUnregisterCallbackTimer(int timerId)
{
    if (timerId < 1 || timerId > MAX_TIMERS || timers[timerId].callback == NULL)
        return fail("unknown timer %d", timerId);
    timers[timerId].callback = NULL;
    return IDL_OK;
}

int idlUIRegisterCallbackButton(button_callback callback)
{
    button = callback;
    return IDL_OK;
}

int idlUIUnregisterCallbackButton(void)
{
    button = NULL;
    return IDL_OK;
}

int idlStubPressKey(int keycode)
{
    if (key_count == MAX_QUEUED)
        return fail("more than %d key presses queued", MAX_QUEUED);
    queued_keys[key_count++] = keycode;
    return IDL_OK;
}

int idlStubClick(int objectId)
{
    if (click_count == MAX_QUEUED)
        return fail("more than %d clicks queued", MAX_QUEUED);
    queued_clicks[click_count++] = objectId;
    return IDL_OK;
}

static int by_layer(const void *a, const void *b)
{
    const struct display_object *p = &objects[*(const int *)a], *q = &objects[*(const int *)b];
    return p->layer != q->layer ? (p->layer > q->layer) - (p->layer < q->layer)
                                : *(const int *)a - *(const int *)b;
}

static void show_display(void)
{
    int shown[MAX_OBJECTS], count = 0;
    for (int id = 1; id <= MAX_OBJECTS; id++)
        if (objects[id].used && objects[id].shown)
            shown[count++] = id;
    qsort(shown, count, sizeof shown[0], by_layer);
    fprintf(stderr, "display: %d object(s)\n", count);
    for (int i = 0; i < count; i++) {
        struct display_object *o = &objects[shown[i]];
        fprintf(stderr, "  %d %s at %d,%d size %dx%d layer %d: ", shown[i], o->is_image ? "image" : "text",
            o->x, o->y, o->xs, o->ys, o->layer);
        if (o->is_image)
            fprintf(stderr, "file \"%s\"\n", o->file);
        else
            fprintf(stderr, "\"%s\" font %s %d colour #%08x\n", o->text, o->font, o->font_size, o->color);
    }
}

int idlUIMainLoop(void)
{
    int keys[MAX_QUEUED], clicks[MAX_QUEUED], keys_now = key_count, clicks_now = click_count;
    memcpy(keys, queued_keys, sizeof keys);
    memcpy(clicks, queued_clicks, sizeof clicks);
    key_count = click_count = 0;
    for (int i = 0; i < keys_now; i++)
        if (button != NULL)
            button(keys[i]);
    for (int i = 0; i < clicks_now; i++) {
        struct display_object *o = find_object(clicks[i]);
        if (o != NULL && o->shown && o->click != NULL)
            o->click(NULL, NULL, NULL, NULL);
    }
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    for (int id = 1; id <= MAX_TIMERS; id++) {
        struct timer *t = &timers[id];
        long elapsed = (now.tv_sec - t->last.tv_sec) * 1000 + (now.tv_nsec - t->last.tv_nsec) / 1000000;
        if (t->callback != NULL && elapsed >= t->interval) {
            t->last = now;
            if (t->callback(NULL) == 0)
                t->callback = NULL;
        }
    }
    if (display_changed)
        show_display();
    display_changed = 0;
    return IDL_OK;
}
