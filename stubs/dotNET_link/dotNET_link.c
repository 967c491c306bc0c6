/* A stand-in for the player's native library dotNET_link, used by the in-process mode
 * (InstantReality.Vrml.EAI.Local): not the player, no renderer. It keeps a scene of nodes and
 * typed field values in memory, parses the plain scene-text subset that stubs/player reads,
 * notifies listeners and carries values along routes. Strings are UTF-16 (char16_t).
 * stub_CreateBrowser is its own export, for the host's part: it gives a new browser with an empty
 * scene. */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <uchar.h>

typedef void (*Fn)(void);
typedef struct Listener { struct Listener *next; Fn cb; } Listener;
typedef struct Field Field;
typedef struct Route { struct Route *next; Field *to; } Route;
struct Field {
	char16_t *name;
	int type, access;	/* BaseField codes 1..20; 1 inputOnly, 2 initializeOnly, 3 inputOutput, 4 outputOnly */
	int n, w, h, comp;	/* n elements at data (SF: 1; SFImage: w*h pixels) */
	void *data;
	Listener *ls;
	Route *routes;
	int busy;		/* set while its change is passed on, so route cycles end */
};
typedef struct Node { char16_t *name, *type; int nf; Field **f; } Node;
typedef struct Browser { Node **top; int ntop; char16_t *url; Listener *ls; } Browser;

enum { SFSTRING = 8, MFNODE = 15, MFSTRING = 17 };
static const char *types[21] = { "", "SFBool", "SFColor", "SFFloat", "SFImage", "SFInt32", "SFNode",
	"SFRotation", "SFString", "SFTime", "SFVec2f", "SFVec3f", "MFColor", "MFFloat", "MFInt32",
	"MFNode", "MFRotation", "MFString", "MFTime", "MFVec2f", "MFVec3f" };
#define P (int)sizeof(void *)
static const int esz[21] = { 0, 4, 12, 4, 4, 4, P, 16, P, 8, 8, 12, 12, 4, 4, P, 16, P, 8, 8, 12 };
#define STR(f) ((f)->type == SFSTRING || (f)->type == MFSTRING)

static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
#define LOCK pthread_mutex_lock(&mu)
#define UNLOCK pthread_mutex_unlock(&mu)

static size_t len16(const char16_t *s) { size_t n = 0; while (s[n]) n++; return n; }
static char16_t *dupn(const char16_t *s, size_t n)
{
	char16_t *d = malloc((n + 1) * sizeof *d);
	memcpy(d, s, n * sizeof *d);
	d[n] = 0;
	return d;
}
static char16_t *dup16(const char16_t *s) { return s ? dupn(s, len16(s)) : NULL; }
static char16_t *ret16(const char16_t *s) { return dup16(s ? s : u""); }
static int eq16(const char16_t *a, const char16_t *b) { while (*a && *a == *b) a++, b++; return *a == *b; }
static int is(const char16_t *t, int n, const char *s)
{
	for (int i = 0; i < n; i++) if (t[i] != (unsigned char)s[i]) return 0;
	return s[n] == 0;
}

/* ---- values ---- */
/* Replaces f's value by n elements from src (NULL: zeros); strings are copied. Lock held. */
static void put(Field *f, int n, const void *src, int w, int h, int comp)
{
	int s = esz[f->type];
	if (STR(f)) for (int i = 0; i < f->n; i++) free(((char16_t **)f->data)[i]);
	f->data = realloc(f->data, (size_t)(n ? n : 1) * s);
	if (src) memcpy(f->data, src, (size_t)n * s); else memset(f->data, 0, (size_t)n * s);
	if (STR(f)) for (int i = 0; i < n; i++) ((char16_t **)f->data)[i] = dup16(((char16_t **)f->data)[i]);
	f->n = n; f->w = w; f->h = h; f->comp = comp;
}

static Fn *snap(Listener *l, int *n)
{
	Fn *v = malloc(sizeof *v);
	for (*n = 0; l; l = l->next) { v = realloc(v, (*n + 1) * sizeof *v); v[(*n)++] = l->cb; }
	return v;
}

/* The value of f was stored: notify its listeners, then carry it along its routes. */
static void changed(Field *f)
{
	struct timespec t;
	clock_gettime(CLOCK_REALTIME, &t);
	double ts = t.tv_sec + t.tv_nsec / 1e9;
	int n, nt = 0;
	LOCK;
	if (f->busy) { UNLOCK; return; }
	f->busy = 1;
	Fn *cb = snap(f->ls, &n);
	Field **to = malloc(sizeof *to);
	for (Route *r = f->routes; r; r = r->next, nt++) {
		put(r->to, f->n, f->data, f->w, f->h, f->comp);
		to = realloc(to, (nt + 1) * sizeof *to);
		to[nt] = r->to;
	}
	UNLOCK;
	for (int i = 0; i < n; i++) ((void (*)(double))cb[i])(ts);
	for (int i = 0; i < nt; i++) changed(to[i]);
	free(cb); free(to);
	LOCK; f->busy = 0; UNLOCK;
}

static void set(Field *f, int n, const void *src)
{
	LOCK; put(f, n, src, 0, 0, 0); UNLOCK;
	changed(f);
}
static void set1(Field *f, int i, const void *src, int notify)
{
	int s = esz[f->type];
	LOCK;
	char *e = (char *)f->data + (size_t)i * s;
	if (i >= 0 && i < f->n) {
		if (STR(f)) free(*(char16_t **)e);
		memcpy(e, src, s);
		if (STR(f)) *(char16_t **)e = dup16(*(char16_t **)e);
	}
	UNLOCK;
	if (notify) changed(f);
}
static void get1(Field *f, int i, void *dst)
{
	LOCK;
	if (i >= 0 && i < f->n) memcpy(dst, (char *)f->data + (size_t)i * esz[f->type], esz[f->type]);
	else memset(dst, 0, esz[f->type]);
	UNLOCK;
}
static char16_t *getstr(Field *f, int i)
{
	LOCK;
	char16_t *s = ret16(i >= 0 && i < f->n ? ((char16_t **)f->data)[i] : NULL);
	UNLOCK;
	return s;
}
static void *getall(Field *f, int *n) { LOCK; *n = f->n; void *p = f->data; UNLOCK; return p; }

/* ---- listeners ---- */
static void *add_listener(Listener **head, Fn cb)
{
	Listener *l = malloc(sizeof *l);
	l->cb = cb;
	LOCK; l->next = *head; *head = l; UNLOCK;
	return l;
}
static void drop_listener(Listener **head, Listener *l)
{
	LOCK;
	for (Listener **p = head; *p; p = &(*p)->next)
		if (*p == l) { *p = l->next; free(l); break; }
	UNLOCK;
}
static void browser_event(Browser *b, int action)
{
	int n;
	LOCK; Fn *cb = snap(b->ls, &n); UNLOCK;
	for (int i = 0; i < n; i++) ((void (*)(int))cb[i])(action);
	free(cb);
}

/* ---- scene text ---- */
static int tok(const char16_t **p, const char16_t **t)
{
	for (;;) {
		while (**p && **p <= ' ') ++*p;
		if (**p != '#') break;
		while (**p && **p != '\n') ++*p;
	}
	*t = *p;
	if (**p == '{' || **p == '}') return ++*p, 1;
	while (**p > ' ' && **p != '{' && **p != '}' && **p != '#') ++*p;
	return (int)(*p - *t);
}
static int word(const char16_t *t, int n) { return n > 0 && *t != '{' && *t != '}'; }

static void free_node(Node *nd)
{
	for (int i = 0; i < nd->nf; i++) {
		Field *f = nd->f[i];
		if (STR(f)) for (int j = 0; j < f->n; j++) free(((char16_t **)f->data)[j]);
		free(f->name); free(f->data); free(f);
	}
	free(nd->f); free(nd->name); free(nd->type); free(nd);
}

/* Parses a scene: an array of its top-level nodes (malloc'd), or NULL if it is not a scene. */
static Node **parse(const char16_t *s, int *count)
{
	static const char *access[5] = { "", "eventIn", "field", "exposedField", "eventOut" };
	Node **v = malloc(sizeof *v);
	const char16_t *t;
	int n = 0, len, a, ty;
	while ((len = tok(&s, &t))) {
		Node *nd = calloc(1, sizeof *nd);
		v = realloc(v, (n + 1) * sizeof *v);
		v[n++] = nd;
		if (is(t, len, "DEF")) {
			len = tok(&s, &t);
			if (!word(t, len)) goto bad;
			nd->name = dupn(t, len);
			len = tok(&s, &t);
		}
		if (!word(t, len)) goto bad;
		nd->type = dupn(t, len);
		len = tok(&s, &t);
		if (!is(t, len, "{")) goto bad;
		while ((len = tok(&s, &t)) && !is(t, len, "}")) {
			for (a = 4; a && !is(t, len, access[a]); a--);
			len = tok(&s, &t);
			for (ty = 20; ty && !is(t, len, types[ty]); ty--);
			len = tok(&s, &t);
			if (!a || !ty || !word(t, len)) goto bad;
			Field *f = calloc(1, sizeof *f);
			f->name = dupn(t, len); f->type = ty; f->access = a;
			f->n = ty == 4 || ty > 11 ? 0 : 1;
			f->data = calloc(1, esz[ty]);
			nd->f = realloc(nd->f, (nd->nf + 1) * sizeof *nd->f);
			nd->f[nd->nf++] = f;
		}
		if (!len) goto bad;
	}
	*count = n;
	return v;
bad:
	while (n) free_node(v[--n]);
	free(v);
	return NULL;
}

/* Reads and parses the first of the URLs (file path or file: URL) that is a readable scene. */
static Node **load(int nu, const char16_t **url, int *count, int *which)
{
	for (int i = 0; i < nu; i++) {
		const char16_t *u = url[i];
		char path[4096], *q = path;
		u += is(u, 7, "file://") ? 7 : is(u, 5, "file:") ? 5 : 0;
		for (; *u && q < path + sizeof path - 4; u++) {	/* UTF-8 */
			unsigned c = *u;
			if (c < 0x80) *q++ = (char)c;
			else if (c < 0x800) { *q++ = (char)(0xC0 | c >> 6); *q++ = (char)(0x80 | (c & 63)); }
			else { *q++ = (char)(0xE0 | c >> 12); *q++ = (char)(0x80 | (c >> 6 & 63)); *q++ = (char)(0x80 | (c & 63)); }
		}
		*q = 0;
		FILE *fp = fopen(path, "rb");
		if (!fp) continue;
		char16_t *text = NULL;
		size_t n = 0;
		int c;
		while ((c = fgetc(fp)) != EOF) { text = realloc(text, (n + 2) * sizeof *text); text[n++] = (char16_t)c; }
		fclose(fp);
		if (!text) text = calloc(1, sizeof *text);
		text[n] = 0;
		Node **v = parse(text, count);
		free(text);
		if (v) { *which = i; return v; }
	}
	return NULL;
}

/* Input (in) or output field of nd by name; an exposedField also answers to set_x / x_changed. */
static Field *lookup(Node *nd, const char16_t *name, int in)
{
	for (int i = 0; nd && name && i < nd->nf; i++) {
		Field *f = nd->f[i];
		size_t k = len16(f->name);
		if (f->access != 3 && f->access != (in ? 1 : 4)) continue;
		if (eq16(f->name, name)) return f;
		if (f->access == 3 && (in ? is(name, 4, "set_") && eq16(name + 4, f->name)
			: len16(name) == k + 8 && !memcmp(name, f->name, k * 2) && eq16(name + k, u"_changed")))
			return f;
	}
	return NULL;
}

static void world(Browser *b, Node **v, int n, const char16_t *url)
{
	LOCK;
	free(b->top); free(b->url);
	b->top = v; b->ntop = n; b->url = dup16(url);
	UNLOCK;
	browser_event(b, 1);
}

/* ---- the exports ---- */
void *stub_CreateBrowser(void) { return calloc(1, sizeof(Browser)); }

void dotNet_Free(void *p) { free(p); }

/* Nodes and fields stay allocated: field wrappers' finalizers may still stop their listeners. */
void dotNet_Browser_Release(Browser *b)
{
	free(b->top); free(b->url);
	while (b->ls) { Listener *l = b->ls; b->ls = l->next; free(l); }
	free(b);
}
void dotNet_Node_Release(Node *nd) { (void)nd; }

char16_t *dotNet_Browser_GetName(Browser *b) { (void)b; return ret16(u"dotNET_link stand-in"); }
char16_t *dotNet_Browser_GetVersion(Browser *b) { (void)b; return ret16(u"1.0"); }
float dotNet_Browser_GetCurrentSpeed(Browser *b) { (void)b; return 0; }
double dotNet_Browser_GetCurrentFrameRate(Browser *b) { (void)b; return 0; }
char16_t *dotNet_Browser_GetWorldURL(Browser *b) { LOCK; char16_t *s = ret16(b->url); UNLOCK; return s; }
void dotNet_Browser_SetDescription(Browser *b, const char16_t *d) { (void)b; (void)d; }	/* no window */

void dotNet_Browser_ReplaceWorld(Browser *b, int n, Node **nodes)
{
	Node **v = malloc((n ? n : 1) * sizeof *v);
	memcpy(v, nodes, n * sizeof *v);
	world(b, v, n, NULL);
}

void dotNet_Browser_LoadURL(Browser *b, int nu, const char16_t **url, int np, const char16_t **param)
{
	(void)np; (void)param;
	int n, i;
	Node **v = load(nu, url, &n, &i);
	if (v) world(b, v, n, url[i]);
	else browser_event(b, 3);
}

int dotNet_Browser_CreateVrmlFromString(Browser *b, const char16_t *text, int *n, Node ***nodes)
{
	(void)b;
	*nodes = parse(text, n);
	return *nodes ? 0 : (*n = 0, 3);
}

int dotNet_Browser_CreateVrmlFromURL(Browser *b, int nu, const char16_t **url, Node *nd, const char16_t *in)
{
	(void)b;
	Field *f = lookup(nd, in, 1);
	int n, i;
	if (!f || f->type != MFNODE) return 3;
	Node **v = load(nu, url, &n, &i);
	if (!v) return 4;
	set(f, n, v);
	free(v);
	return 0;
}

Node *dotNet_Browser_GetNode(Browser *b, const char16_t *name)
{
	Node *r = NULL;
	LOCK;
	for (int i = 0; i < b->ntop && !r; i++)
		if (b->top[i] && b->top[i]->name && eq16(b->top[i]->name, name)) r = b->top[i];
	UNLOCK;
	return r;
}

static int route(Node *from, const char16_t *out, Node *to, const char16_t *in, int add)
{
	Field *a = lookup(from, out, 0), *z = lookup(to, in, 1);
	Route **p;
	if (!a) return 2;
	if (!z || z->type != a->type) return 3;
	LOCK;
	for (p = &a->routes; *p && (*p)->to != z; p = &(*p)->next);
	if (add && !*p) { *p = calloc(1, sizeof **p); (*p)->to = z; }
	if (!add && *p) { Route *r = *p; *p = r->next; free(r); }
	UNLOCK;
	return 0;
}
int dotNet_Browser_AddRoute(Node *from, const char16_t *out, Node *to, const char16_t *in) { return route(from, out, to, in, 1); }
int dotNet_Browser_DeleteRoute(Node *from, const char16_t *out, Node *to, const char16_t *in) { return route(from, out, to, in, 0); }

void *dotNet_Browser_StartEvents(Browser *b, void (*cb)(int)) { return add_listener(&b->ls, (Fn)cb); }
void dotNet_Browser_StopEvents(Browser *b, Listener *l) { drop_listener(&b->ls, l); }
void *dotNet_Field_StartEvents(Field *f, void (*cb)(double)) { return add_listener(&f->ls, (Fn)cb); }
void dotNet_Field_StopEvents(Field *f, Listener *l) { drop_listener(&f->ls, l); }
void dotNet_Field_Send(Field *f) { changed(f); }

char16_t *dotNet_Node_GetType(Node *nd) { return ret16(nd->type); }
static Field *field_of(Node *nd, const char16_t *name, int in, int32_t *type, int32_t *access)
{
	Field *f = lookup(nd, name, in);
	*type = f ? f->type : 0;
	*access = f ? f->access : 0;
	return f;
}
Field *dotNet_Node_GetEventIn(Node *nd, const char16_t *name, int32_t *type, int32_t *access) { return field_of(nd, name, 1, type, access); }
Field *dotNet_Node_GetEventOut(Node *nd, const char16_t *name, int32_t *type, int32_t *access) { return field_of(nd, name, 0, type, access); }

int32_t dotNet_MField_GetSize(Field *f) { LOCK; int n = f->n; UNLOCK; return n; }

/* single values: SFBool is an int32 bool */
#define SF(T, C) \
	void dotNet_##T##_SetValue(Field *f, C v) { set(f, 1, &v); } \
	C dotNet_##T##_GetValue(Field *f) { C v; get1(f, 0, &v); return v; }
SF(SFBool, int32_t) SF(SFInt32, int32_t) SF(SFFloat, float) SF(SFTime, double) SF(SFNode, Node *)
#define SFA(T) \
	void dotNet_##T##_SetValue(Field *f, const float *v) { set(f, 1, v); } \
	void dotNet_##T##_GetValue(Field *f, float *v) { get1(f, 0, v); }
SFA(SFColor) SFA(SFRotation) SFA(SFVec2f) SFA(SFVec3f)
void dotNet_SFString_SetValue(Field *f, const char16_t *v) { set(f, 1, &v); }
char16_t *dotNet_SFString_GetValue(Field *f) { return getstr(f, 0); }

void dotNet_SFImage_SetValue(Field *f, int32_t w, int32_t h, int32_t comp, const int32_t *px)
{
	LOCK; put(f, w * h, px, w, h, comp); UNLOCK;
	changed(f);
}
int32_t dotNet_SFImage_GetWidth(Field *f) { return f->w; }
int32_t dotNet_SFImage_GetHeight(Field *f) { return f->h; }
int32_t dotNet_SFImage_GetComponents(Field *f) { return f->comp; }
int32_t dotNet_SFImage_GetNumPixels(Field *f) { return f->n; }
void dotNet_SFImage_GetPixels(Field *f, int32_t *px) { LOCK; memcpy(px, f->data, (size_t)f->n * 4); UNLOCK; }

/* multiple values; numeric GetValue points into the stand-in's own storage */
#define MF(T, C) \
	void dotNet_##T##_SetValue(Field *f, int32_t n, C const *v) { set(f, n, v); } \
	void dotNet_##T##_Set1Value(Field *f, int32_t i, C v) { set1(f, i, &v, 1); }
MF(MFFloat, float) MF(MFInt32, int32_t) MF(MFTime, double) MF(MFNode, Node *) MF(MFString, const char16_t *)
#define MFGET(T, C) \
	void *dotNet_##T##_GetValue(Field *f, int32_t *n) { return getall(f, n); } \
	C dotNet_##T##_Get1Value(Field *f, int32_t i) { C v; get1(f, i, &v); return v; }
MFGET(MFFloat, float) MFGET(MFInt32, int32_t) MFGET(MFTime, double)
Node *dotNet_MFNode_Get1Value(Field *f, int32_t i) { Node *v; get1(f, i, &v); return v; }
char16_t *dotNet_MFString_Get1Value(Field *f, int32_t i) { return getstr(f, i); }
void dotNet_MFNode_GetValue(Field *f, int32_t *n, Node ***nodes)
{
	LOCK;
	*n = f->n;
	*nodes = malloc((f->n ? f->n : 1) * sizeof **nodes);
	memcpy(*nodes, f->data, (size_t)f->n * sizeof **nodes);
	UNLOCK;
}

/* MFColor/MFVec2f/MFVec3f SetValue resize and hand back the buffer; dotNet_Field_Send follows */
#define MFV(T) \
	void *dotNet_##T##_SetValue(Field *f, int32_t n) { LOCK; put(f, n, NULL, 0, 0, 0); void *p = f->data; UNLOCK; return p; } \
	void *dotNet_##T##_GetValue(Field *f, int32_t *n) { return getall(f, n); } \
	void dotNet_##T##_Set1Value(Field *f, int32_t i, const float *v) { set1(f, i, v, 1); } \
	void dotNet_##T##_Get1Value(Field *f, int32_t i, float *v) { get1(f, i, v); }
MFV(MFColor) MFV(MFVec2f) MFV(MFVec3f)
/* MFRotation_Resize and MFRotation_Set1Value are followed by dotNet_Field_Send */
void dotNet_MFRotation_Resize(Field *f, int32_t n) { LOCK; put(f, n, NULL, 0, 0, 0); UNLOCK; }
void dotNet_MFRotation_Set1Value(Field *f, int32_t i, const float *v) { set1(f, i, v, 0); }
void dotNet_MFRotation_Get1Value(Field *f, int32_t i, float *v) { get1(f, i, v); }
