/*
 * Stand-in for the TaldaNixCOM scoring engine, which can't be had here. Built with gcc into
 * libole32.so: under Mono, `new TaldaNixCOMClass()` calls CoCreateInstance from "ole32", so with
 * LD_LIBRARY_PATH pointing here TalreLin gets this object and each call runs through its interop
 * declarations. Vtable: IUnknown, IDispatch (not implemented), then ITaldaNixCOM in DispId order.
 * BSTRs use Mono's layout: a 4-byte byte length before the UTF-16 text, allocated with malloc.
 * Text is handled as ASCII.
 */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t HRESULT;
typedef uint16_t *BSTR;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

#define S_OK 0
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define CLASS_E_CLASSNOTAVAILABLE ((HRESULT)0x80040111)

static const GUID IID_IUnknown = {0, 0, 0, {0xC0, 0, 0, 0, 0, 0, 0, 0x46}};
static const GUID IID_IDispatch = {0x00020400, 0, 0, {0xC0, 0, 0, 0, 0, 0, 0, 0x46}};
static const GUID IID_ITaldaNixCOM = {0xDA6FC405, 0xEF2A, 0x46E6, {0xB5, 0xE0, 0xA1, 0x76, 0x54, 0x7D, 0x4A, 0x53}};
static const GUID CLSID_TaldaNixCOM = {0xED359201, 0x1969, 0x4DA4, {0x89, 0xEE, 0x4E, 0x1A, 0x14, 0x42, 0x62, 0x82}};

/* Item types; lists[SCORES] holds the scores of the last Calculate. */
enum { SCORES, RESPONSE, LOGIC, FLAG, PROBLEM, KINDS, JSON_SCORE = 11, JSON_FLAG, JSON_PROB };
enum { OK, ERR_TYPE, ERR_ITEM, ERR_NAME, ERR_SYNTAX, ERR_DIV_ZERO, ERRORS };
static const char *descriptions[ERRORS] = {"No error", "Unknown type", "Item without '='",
                                           "Unknown name", "Malformed expression", "Division by zero"};

typedef struct { char *name, *text; double value; } Item;
typedef struct { Item *items; int count; } List;
typedef struct { void **vtbl; int refs, error, scored; List lists[KINDS]; } Engine;
typedef struct { Engine *e; const char *p; int depth; } Parser;

static char *narrow(BSTR b)
{
    size_t n = b ? ((uint32_t *)b)[-1] / 2 : 0;
    char *s = malloc(n + 1);
    for (size_t i = 0; i < n; i++) s[i] = b[i] < 128 ? (char)b[i] : '?';
    s[n] = 0;
    return s;
}

static BSTR widen(const char *s)
{
    size_t n = strlen(s);
    uint32_t *p = malloc(4 + 2 * n + 2);
    p[0] = (uint32_t)(2 * n);
    BSTR w = (BSTR)(p + 1);
    for (size_t i = 0; i <= n; i++) w[i] = (unsigned char)s[i];
    return w;
}

static char *trim(char *s)
{
    while (isspace((unsigned char)*s)) s++;
    char *end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1])) *--end = 0;
    return s;
}

static void fail(Engine *e, int code) { if (!e->error) e->error = code; }

static void clear(List *l)
{
    for (int i = 0; i < l->count; i++) { free(l->items[i].name); free(l->items[i].text); }
    free(l->items);
    l->items = NULL;
    l->count = 0;
}

/* Splits data on the delimiter into NAME=TEXT items appended to the list. */
static void split(Engine *e, BSTR data, char delim, List *l)
{
    char *all = narrow(data), *piece = all;
    while (piece && !e->error) {
        char *next = strchr(piece, delim);
        if (next) *next++ = 0;
        char *eq = strchr(piece, '=');
        if (eq) {
            *eq = 0;
            l->items = realloc(l->items, (l->count + 1) * sizeof(Item));
            l->items[l->count++] = (Item){strdup(trim(piece)), strdup(trim(eq + 1)), 0};
        } else if (*trim(piece)) {
            fail(e, ERR_ITEM);
        }
        piece = next;
    }
    free(all);
}

static Item *find(List *l, int count, const char *name, size_t n)
{
    for (int i = 0; i < count; i++)
        if (strlen(l->items[i].name) == n && !strncmp(l->items[i].name, name, n)) return &l->items[i];
    return NULL;
}

static double evaluate(Engine *e, const char *text, int depth);

static double expr(Parser *ps);

static void skip_space(Parser *ps) { while (isspace((unsigned char)*ps->p)) ps->p++; }

static double factor(Parser *ps)
{
    skip_space(ps);
    const char *s = ps->p;
    if (*s == '(') {
        ps->p++;
        double v = expr(ps);
        skip_space(ps);
        if (*ps->p == ')') ps->p++; else fail(ps->e, ERR_SYNTAX);
        return v;
    }
    if (*s == '-') { ps->p++; return -factor(ps); }
    if (isdigit((unsigned char)*s) || *s == '.') {
        char *end;
        double v = strtod(s, &end);
        ps->p = end;
        return v;
    }
    if (!isalpha((unsigned char)*s) && *s != '_') { fail(ps->e, ERR_SYNTAX); return 0; }
    while (isalnum((unsigned char)*ps->p) || *ps->p == '_') ps->p++;
    size_t n = ps->p - s;
    Engine *e = ps->e;
    Item *it;
    if ((it = find(&e->lists[RESPONSE], e->lists[RESPONSE].count, s, n))) return it->value;
    if ((it = find(&e->lists[LOGIC], e->lists[LOGIC].count, s, n))) return evaluate(e, it->text, ps->depth + 1);
    if ((it = find(&e->lists[SCORES], e->scored, s, n))) return it->value;
    fail(e, ERR_NAME);
    return 0;
}

static double term(Parser *ps)
{
    double v = factor(ps);
    for (;;) {
        skip_space(ps);
        char op = *ps->p;
        if (op != '*' && op != '/') return v;
        ps->p++;
        double r = factor(ps);
        if (op == '*') v *= r;
        else if (r == 0) fail(ps->e, ERR_DIV_ZERO);
        else v /= r;
    }
}

static double expr(Parser *ps)
{
    double v = term(ps);
    for (;;) {
        skip_space(ps);
        char op = *ps->p;
        if (op != '+' && op != '-') return v;
        ps->p++;
        v = op == '+' ? v + term(ps) : v - term(ps);
    }
}

/* A logic item that names itself, directly or not, is malformed. */
static double evaluate(Engine *e, const char *text, int depth)
{
    Parser ps = {e, text, depth};
    if (depth > 32) { fail(e, ERR_SYNTAX); return 0; }
    double v = expr(&ps);
    if (*ps.p) fail(e, ERR_SYNTAX);
    return e->error ? 0 : v;
}

static HRESULT Add(Engine *e, int type, BSTR data, signed char delim)
{
    e->error = OK;
    if (type < RESPONSE || type > PROBLEM) { fail(e, ERR_TYPE); return S_OK; }
    List *l = &e->lists[type];
    int first = l->count;
    split(e, data, delim, l);
    for (int i = first; i < l->count && type == RESPONSE; i++) {
        char *end;
        l->items[i].value = strtod(l->items[i].text, &end);
        if (end == l->items[i].text || *end) fail(e, ERR_SYNTAX);
    }
    return S_OK;
}

static HRESULT Calculate(Engine *e, BSTR equation, signed char delim)
{
    e->error = OK;
    clear(&e->lists[SCORES]);
    e->scored = 0;
    split(e, equation, delim, &e->lists[SCORES]);
    for (; e->scored < e->lists[SCORES].count && !e->error; e->scored++)
        e->lists[SCORES].items[e->scored].value = evaluate(e, e->lists[SCORES].items[e->scored].text, 0);
    for (int type = FLAG; type <= PROBLEM; type++)
        for (int i = 0; i < e->lists[type].count; i++)
            e->lists[type].items[i].value = e->error ? 0 : evaluate(e, e->lists[type].items[i].text, 0);
    return S_OK;
}

static HRESULT GetJSon(Engine *e, int type, BSTR *json)
{
    List *l = &e->lists[type == JSON_SCORE ? SCORES : type == JSON_FLAG ? FLAG : PROBLEM];
    size_t size = 3;
    for (int i = 0; i < l->count; i++) size += strlen(l->items[i].name) + 32;
    char *s = malloc(size), *p = s;
    e->error = OK;
    if (type < JSON_SCORE || type > JSON_PROB) { fail(e, ERR_TYPE); *s = 0; }
    else {
        *p++ = type == JSON_SCORE ? '{' : '[';
        for (int i = 0; i < l->count; i++) {
            if (type == JSON_SCORE)
                p += sprintf(p, "%s\"%s\":%.15g", p - s > 1 ? "," : "", l->items[i].name, l->items[i].value);
            else if (l->items[i].value > 0)
                p += sprintf(p, "%s\"%s\"", p - s > 1 ? "," : "", l->items[i].name);
        }
        strcpy(p, type == JSON_SCORE ? "}" : "]");
    }
    *json = widen(s);
    free(s);
    return S_OK;
}

static HRESULT GetErrorCode(Engine *e, int *code) { *code = e->error; return S_OK; }

static HRESULT GetErrorDescription(Engine *e, int code, BSTR *text)
{
    (void)e;
    *text = widen(code >= 0 && code < ERRORS ? descriptions[code] : "Unknown error code");
    return S_OK;
}

#define TYPE_GETTER(name, value) \
    static HRESULT name(Engine *e, int *type) { (void)e; *type = value; return S_OK; }
TYPE_GETTER(GetResponseType, RESPONSE)
TYPE_GETTER(GetLogicType, LOGIC)
TYPE_GETTER(GetFlagType, FLAG)
TYPE_GETTER(GetProblemType, PROBLEM)
TYPE_GETTER(JsonScoreType, JSON_SCORE)
TYPE_GETTER(JsonFlagType, JSON_FLAG)
TYPE_GETTER(JsonProbType, JSON_PROB)

static HRESULT QueryInterface(Engine *e, const GUID *iid, void **out);
static uint32_t AddRef(Engine *e) { return ++e->refs; }

static uint32_t Release(Engine *e)
{
    if (--e->refs) return e->refs;
    for (int i = 0; i < KINDS; i++) clear(&e->lists[i]);
    free(e);
    return 0;
}

static HRESULT NotImplemented(void) { return E_NOTIMPL; }

static void *vtbl[] = {QueryInterface, AddRef, Release, NotImplemented, NotImplemented, NotImplemented,
                       NotImplemented, Add, Calculate, GetJSon, GetErrorCode, GetErrorDescription,
                       GetResponseType, GetLogicType, GetFlagType, GetProblemType, JsonScoreType,
                       JsonFlagType, JsonProbType};

static HRESULT QueryInterface(Engine *e, const GUID *iid, void **out)
{
    if (memcmp(iid, &IID_IUnknown, sizeof(GUID)) && memcmp(iid, &IID_IDispatch, sizeof(GUID)) &&
        memcmp(iid, &IID_ITaldaNixCOM, sizeof(GUID))) {
        *out = NULL;
        return E_NOINTERFACE;
    }
    AddRef(e);
    *out = e;
    return S_OK;
}

HRESULT CoCreateInstance(const GUID *clsid, void *outer, uint32_t context, const GUID *iid, void **out)
{
    (void)outer; (void)context;
    if (memcmp(clsid, &CLSID_TaldaNixCOM, sizeof(GUID))) return CLASS_E_CLASSNOTAVAILABLE;
    Engine *e = calloc(1, sizeof(Engine));
    e->vtbl = vtbl;
    HRESULT hr = QueryInterface(e, iid, out);
    if (hr) free(e);
    return hr;
}
