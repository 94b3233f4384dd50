/*
 * Plain stand-in for the CAD host's native add-in library Creo30Addin.dll (the CAD system can't
 * be had), built into libCreo30Addin.so, which Mono finds for Creo30Addin.dll.
 *
 * The open model is the path in the environment variable CREO_MODEL until OpenModel opens
 * another. A model file is a text file whose lines are KEY=VALUE parameters or @name of a
 * component file in the same folder; the structure is returned as BritezaGraph JSON with each
 * file's full path in *fullpath*. Strings are BSTRs as Mono passes them: a 4-byte byte length
 * before the UTF-16 text, allocated with malloc.
 */
#define _POSIX_C_SOURCE 200809L
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>

typedef uint16_t wchar16;

static char *g_model = NULL;

/* ---- BSTR <-> UTF-8 ---- */

static char *bstr_to_utf8(const wchar16 *b)
{
    if (!b) return strdup("");
    uint32_t n = ((const uint32_t *)b)[-1] / 2;
    char *out = malloc(n * 3 + 1), *p = out;
    for (uint32_t i = 0; i < n; i++) {
        uint32_t c = b[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) c = 0x10000 + ((c - 0xD800) << 10) + (b[++i] - 0xDC00);
        if (c < 0x80) *p++ = c;
        else if (c < 0x800) { *p++ = 0xC0 | c >> 6; *p++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *p++ = 0xE0 | c >> 12; *p++ = 0x80 | (c >> 6 & 0x3F); *p++ = 0x80 | (c & 0x3F); }
        else { *p++ = 0xF0 | c >> 18; *p++ = 0x80 | (c >> 12 & 0x3F); *p++ = 0x80 | (c >> 6 & 0x3F); *p++ = 0x80 | (c & 0x3F); }
    }
    *p = 0;
    return out;
}

static wchar16 *utf8_to_bstr(const char *s)
{
    size_t len = strlen(s);
    uint32_t *mem = malloc(4 + len * 4 + 2);
    wchar16 *w = (wchar16 *)(mem + 1);
    const unsigned char *p = (const unsigned char *)s;
    uint32_t n = 0;
    while (*p) {
        uint32_t c;
        if (*p < 0x80) c = *p++;
        else if (*p < 0xE0) { c = (*p++ & 0x1F) << 6; c |= *p++ & 0x3F; }
        else if (*p < 0xF0) { c = (*p++ & 0x0F) << 12; c |= (*p++ & 0x3F) << 6; c |= *p++ & 0x3F; }
        else { c = (*p++ & 0x07) << 18; c |= (*p++ & 0x3F) << 12; c |= (*p++ & 0x3F) << 6; c |= *p++ & 0x3F; }
        if (c >= 0x10000) { c -= 0x10000; w[n++] = 0xD800 + (c >> 10); w[n++] = 0xDC00 + (c & 0x3FF); }
        else w[n++] = c;
    }
    w[n] = 0;
    mem[0] = n * 2;
    return w;
}

/* ---- a growing text buffer ---- */

typedef struct { char *s; size_t len, cap; } buf_t;

static void put(buf_t *b, const char *s, size_t n)
{
    if (b->len + n + 1 > b->cap) { b->cap = (b->len + n + 1) * 2; b->s = realloc(b->s, b->cap); }
    memcpy(b->s + b->len, s, n);
    b->len += n;
    b->s[b->len] = 0;
}

static void puts_(buf_t *b, const char *s) { put(b, s, strlen(s)); }

static void put_json_str(buf_t *b, const char *s)
{
    puts_(b, "\"");
    for (; *s; s++) {
        char esc[8];
        if (*s == '"' || *s == '\\') { esc[0] = '\\'; esc[1] = *s; put(b, esc, 2); }
        else if ((unsigned char)*s < 0x20) { snprintf(esc, sizeof esc, "\\u%04x", *s); puts_(b, esc); }
        else put(b, s, 1);
    }
    puts_(b, "\"");
}

static char *read_file(const char *path)
{
    FILE *f = fopen(path, "rb");
    if (!f) return NULL;
    buf_t b = {0};
    char tmp[4096];
    size_t n;
    while ((n = fread(tmp, 1, sizeof tmp, f)) > 0) put(&b, tmp, n);
    fclose(f);
    if (!b.s) put(&b, "", 0);
    return b.s;
}

/* One node: the file's parameters as properties, its components as children. */
static void put_node(buf_t *b, const char *path, int depth)
{
    char *text = read_file(path);
    puts_(b, "{\"entity\":{\"id\":0,\"type\":\"\",\"properties\":{\"*fullpath*\":");
    put_json_str(b, path);
    buf_t kids = {0};
    char *save = NULL;
    for (char *line = text ? strtok_r(text, "\r\n", &save) : NULL; line; line = strtok_r(NULL, "\r\n", &save)) {
        char *eq = strchr(line, '=');
        if (line[0] == '@' && depth < 16) {
            char child[4096];
            const char *slash = strrchr(path, '/');
            snprintf(child, sizeof child, "%.*s%s", slash ? (int)(slash - path + 1) : 0, path, line + 1);
            puts_(&kids, kids.len ? "," : "");
            put_node(&kids, child, depth + 1);
        } else if (eq) {
            *eq = 0;
            puts_(b, ",");
            put_json_str(b, line);
            puts_(b, ":");
            put_json_str(b, eq + 1);
        }
    }
    puts_(b, "}},\"relation\":{\"id\":0,\"type\":\"\",\"lType\":\"\",\"properties\":{}},\"strategy\":0,\"children\":[");
    if (kids.s) puts_(b, kids.s);
    puts_(b, "]}");
    free(kids.s);
    free(text);
}

static wchar16 *graph_of(const char *path)
{
    buf_t b = {0};
    puts_(&b, "{\"roots\":[");
    put_node(&b, path, 0);
    puts_(&b, "]}");
    wchar16 *w = utf8_to_bstr(b.s);
    free(b.s);
    return w;
}

static const char *current_model(void)
{
    if (!g_model) {
        const char *env = getenv("CREO_MODEL");
        g_model = strdup(env ? env : "");
    }
    return g_model;
}

static int exists(const char *path)
{
    FILE *f = fopen(path, "rb");
    if (f) fclose(f);
    return f != NULL;
}

/* ---- the exports ---- */

int SaveFile(wchar16 **newPath)
{
    const char *m = current_model();
    *newPath = *m ? utf8_to_bstr(m) : NULL;
    return *m != 0;
}

void GetCurModelStructure(wchar16 **json)
{
    const char *m = current_model();
    *json = *m && exists(m) ? graph_of(m) : NULL;
}

void GetCurModelProps(const wchar16 *path, wchar16 **json)
{
    char *p = bstr_to_utf8(path);
    *json = exists(p) ? graph_of(p) : NULL;
    free(p);
}

void Logined(void) { printf("Logined\n"); fflush(stdout); }

void Logouted(void) { printf("Logouted\n"); fflush(stdout); }

void OpenModel(const wchar16 *path)
{
    free(g_model);
    g_model = bstr_to_utf8(path);
    printf("OpenModel %s\n", g_model);
    fflush(stdout);
}

void GetModelPath(wchar16 **path)
{
    const char *m = current_model();
    *path = *m ? utf8_to_bstr(m) : NULL;
}

int PostTest(const wchar16 *in, wchar16 **out)
{
    char *s = bstr_to_utf8(in);
    *out = utf8_to_bstr(s);
    free(s);
    return 1;
}

/* A small valid PDF beside the drawing that shows the drawing's text, one line a text line. */
int ConvertPDF(const wchar16 *drw, wchar16 **pdf)
{
    char *path = bstr_to_utf8(drw);
    char *text = read_file(path);
    *pdf = NULL;
    if (!text) { free(path); return 0; }

    buf_t content = {0};
    puts_(&content, "BT /F1 10 Tf 40 800 Td 12 TL\n");
    for (char *line = strtok(text, "\r\n"); line; line = strtok(NULL, "\r\n")) {
        puts_(&content, "(");
        for (unsigned char *c = (unsigned char *)line; *c; c++) {
            char esc[8];
            if (*c == '(' || *c == ')' || *c == '\\' || *c >= 0x80) snprintf(esc, sizeof esc, "\\%03o", *c);
            else { esc[0] = *c; esc[1] = 0; }
            puts_(&content, esc);
        }
        puts_(&content, ") Tj T*\n");
    }
    puts_(&content, "ET\n");

    buf_t out = {0};
    long offs[6];
    char tmp[256];
    puts_(&out, "%PDF-1.4\n");
    offs[1] = out.len; puts_(&out, "1 0 obj << /Type /Catalog /Pages 2 0 R >> endobj\n");
    offs[2] = out.len; puts_(&out, "2 0 obj << /Type /Pages /Kids [3 0 R] /Count 1 >> endobj\n");
    offs[3] = out.len; puts_(&out, "3 0 obj << /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >> endobj\n");
    offs[4] = out.len; snprintf(tmp, sizeof tmp, "4 0 obj << /Length %zu >> stream\n", content.len); puts_(&out, tmp);
    puts_(&out, content.s); puts_(&out, "endstream endobj\n");
    offs[5] = out.len; puts_(&out, "5 0 obj << /Type /Font /Subtype /Type1 /BaseFont /Helvetica >> endobj\n");
    long xref = out.len;
    puts_(&out, "xref\n0 6\n0000000000 65535 f \n");
    for (int i = 1; i < 6; i++) { snprintf(tmp, sizeof tmp, "%010ld 00000 n \n", offs[i]); puts_(&out, tmp); }
    snprintf(tmp, sizeof tmp, "trailer << /Size 6 /Root 1 0 R >>\nstartxref\n%ld\n%%%%EOF\n", xref); puts_(&out, tmp);

    /* a.drw.3 -> a.pdf */
    char *pdfPath = malloc(strlen(path) + 8);
    strcpy(pdfPath, path);
    char *dot = strrchr(pdfPath, '.');
    if (dot && dot[1] >= '0' && dot[1] <= '9') { *dot = 0; dot = strrchr(pdfPath, '.'); }
    if (dot && strchr(dot, '/') == NULL) *dot = 0;
    strcat(pdfPath, ".pdf");
    FILE *f = fopen(pdfPath, "wb");
    int ok = f != NULL;
    if (f) { fwrite(out.s, 1, out.len, f); fclose(f); *pdf = utf8_to_bstr(pdfPath); }
    free(pdfPath); free(out.s); free(content.s); free(text); free(path);
    return ok;
}

static int sign(const wchar16 *drw, const wchar16 *info, const char *tag)
{
    char *path = bstr_to_utf8(drw), *s = bstr_to_utf8(info);
    FILE *f = exists(path) ? fopen(path, "ab") : NULL;
    if (f) { fprintf(f, "\n%s=%s\n", tag, s); fclose(f); }
    free(path); free(s);
    return f != NULL;
}

int Signature(const wchar16 *drw, const wchar16 *info) { return sign(drw, info, "SIGNATURE"); }

int Signature_Old(const wchar16 *drw, const wchar16 *info) { return sign(drw, info, "SIGNATURE_OLD"); }
