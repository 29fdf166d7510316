/*
 * TcMgrInteropHelper.c: a plain stand-in for TcMgrInteropHelper.dll, which cannot be had here.
 * - DGNV8*: the DGN V8 functions that cDgnV8FileIO calls, over this stand-in's own simple layout,
 *   not MicroStation's: a header (tag "EVNZDGN8", dimension, next element id, colour table) and
 *   element records (id, type, points, part ends, and the attributes as cDgnV8FileIO's
 *   _tElementAttribs holds them). A file is read whole on open and written back on a saving close.
 * - PRJ*: the coordinate systems and transforms that SystemConverter calls, handed on to PROJ
 *   (EPSG codes in, transformed coordinates out).
 * Built by test.sh with gcc (linked with -lproj) into libTcMgrInteropHelper.so beside
 * LORVETEC.dll; stdcall is the plain C convention here.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <math.h>
#include <proj.h>

#define MAGIC	"EVNZDGN8"
#define T_CELL	2
#define T_PATH	4
#define T_POLY	6
#define T_CPATH	12
#define T_CPOLY	14
#define T_ELIP	15
#define T_ELA	16
#define T_TEXT	17
#define T_POINT	201

typedef struct {
	long long id; int feature, mslink, mstable, attributesSize; unsigned short attributes[256];
	int level, color, style, weight; char text[255]; double height; char font[32]; double rotation;
	int justification, rgbcolor; char symbol[32]; double xscale, yscale; int idfont; double startAngle, endAngle;
} Attribs;
typedef struct { int type, deleted, npts, nparts; Attribs a; double *pts; int *ix; } Elem;
typedef struct { char magic[8]; int dim, count; long long nextid; int colors[256]; } Header;
typedef struct { Header h; Elem **e; int n; } V8;

static void addelem(V8 *h, Elem *e)
{
	if ((h->n & 63) == 0) h->e = realloc(h->e, (h->n + 64) * sizeof(Elem *));
	h->e[h->n++] = e;
}

static void freefile(V8 *h)
{
	for (int i = 0; i < h->n; i++) { free(h->e[i]->pts); free(h->e[i]->ix); free(h->e[i]); }
	free(h->e); free(h);
}

/* Ellipses and arcs keep their centre; their points are stroked from the axes (xscale, yscale),
   rotation and angles, all in radians. */
static int points(Elem *e, double *g)
{
	if (e->type != T_ELIP && e->type != T_ELA)
	{
		if (g) memcpy(g, e->pts, e->npts * 24);
		return e->npts;
	}
	double a0 = e->type == T_ELIP ? 0 : e->a.startAngle, sw = e->type == T_ELIP ? 2 * M_PI : e->a.endAngle - e->a.startAngle;
	int n = (int)ceil(fabs(sw) * 36 / M_PI);
	n = n < 2 ? 2 : n > 144 ? 144 : n;
	for (int i = 0; g && i <= n; i++)
	{
		double a = a0 + sw * i / n, x = e->a.xscale * cos(a), y = e->a.yscale * sin(a), r = e->a.rotation;
		g[3 * i] = e->pts[0] + x * cos(r) - y * sin(r); g[3 * i + 1] = e->pts[1] + x * sin(r) + y * cos(r); g[3 * i + 2] = e->pts[2];
	}
	if (g && e->type == T_ELIP) memcpy(g + 3 * n, g, 24);
	return n + 1;
}

static void extents(Elem *e, double *x)
{
	int n = points(e, NULL);
	double *g = malloc(n * 24 + 24);
	points(e, g);
	for (int k = 0; k < 3; k++) { x[k] = n ? g[k] : 0; x[k + 3] = x[k]; }
	for (int i = 1; i < n; i++)
		for (int k = 0; k < 3; k++)
		{
			if (g[3 * i + k] < x[k]) x[k] = g[3 * i + k];
			if (g[3 * i + k] > x[k + 3]) x[k + 3] = g[3 * i + k];
		}
	free(g);
}

/* Sets the geometry; false when the points do not fit the element type. */
static int setgeom(Elem *e, int n, const double *pts, int nparts, const int *ix)
{
	int one = e->type == T_ELIP || e->type == T_ELA || e->type == T_TEXT || e->type == T_CELL || e->type == T_POINT;
	if (n < 1 || !pts || (one && n != 1) || (!one && n < 2) || (nparts > 1 && !ix)) return 0;
	if (e->type == T_PATH || e->type == T_CPATH) e->type = nparts > 1 ? T_CPATH : T_PATH;
	if (e->type == T_POLY || e->type == T_CPOLY) e->type = nparts > 1 ? T_CPOLY : T_POLY;
	free(e->pts); free(e->ix);
	e->npts = n; e->nparts = nparts > 1 ? nparts : 0;
	e->pts = malloc(n * 24); memcpy(e->pts, pts, n * 24);
	e->ix = malloc(e->nparts * sizeof(int) + 1);
	if (e->nparts) memcpy(e->ix, ix, e->nparts * sizeof(int));
	return 1;
}

static void setattribs(Elem *e, Attribs *a)
{
	long long id = e->a.id;
	e->a = *a;
	e->a.id = a->id = id;
	e->a.text[254] = e->a.font[31] = e->a.symbol[31] = 0;
	if (e->a.attributesSize < 0 || e->a.attributesSize > 256) e->a.attributesSize = 0;
}

V8 *DGNV8CreateFile(const char *name, int is3D)
{
	static const int base[8] = { 0xFFFFFF, 0xFF0000, 0x00FF00, 0x0000FF, 0x00FFFF, 0xFF00FF, 0x007FFF, 0xFFFF00 };
	V8 *h = calloc(1, sizeof(V8));
	memcpy(h->h.magic, MAGIC, 8);
	h->h.dim = is3D ? 3 : 2; h->h.nextid = 1;
	for (int i = 0; i < 256; i++)
		h->h.colors[i] = i < 8 ? base[i] : ((i * 37 % 256) | (i * 91 % 256) << 8 | (i * 53 % 256) << 16);
	return h;
}

V8 *DGNV8OpenFile(const char *name)
{
	FILE *f = fopen(name, "rb");
	if (!f) return NULL;
	V8 *h = calloc(1, sizeof(V8));
	int ok = fread(&h->h, sizeof(Header), 1, f) == 1 && !memcmp(h->h.magic, MAGIC, 8);
	for (int i = 0; ok && i < h->h.count; i++)
	{
		Elem *e = calloc(1, sizeof(Elem));
		ok = fread(e, sizeof(Elem), 1, f) == 1;
		e->pts = malloc(ok ? e->npts * 24 + 1 : 1); e->ix = malloc(ok ? e->nparts * sizeof(int) + 1 : 1);
		ok = ok && fread(e->pts, 24, e->npts, f) == (size_t)e->npts && fread(e->ix, sizeof(int), e->nparts, f) == (size_t)e->nparts;
		addelem(h, e);
	}
	fclose(f);
	if (!ok) { freefile(h); return NULL; }
	return h;
}

void DGNV8CloseFile(V8 *h, int save, const char *name)
{
	FILE *f = save && name ? fopen(name, "wb") : NULL;
	if (f)
	{
		h->h.count = 0;
		for (int i = 0; i < h->n; i++) h->h.count += !h->e[i]->deleted;
		fwrite(&h->h, sizeof(Header), 1, f);
		for (int i = 0; i < h->n; i++)
		{
			Elem *e = h->e[i];
			if (e->deleted) continue;
			fwrite(e, sizeof(Elem), 1, f); fwrite(e->pts, 24, e->npts, f); fwrite(e->ix, sizeof(int), e->nparts, f);
		}
		fclose(f);
	}
	freefile(h);
}

void DGNV8GetExtents(V8 *h, double *ext)
{
	int any = 0;
	double x[6];
	memset(ext, 0, 6 * sizeof(double));
	for (int i = 0; i < h->n; i++)
	{
		if (h->e[i]->deleted) continue;
		extents(h->e[i], x);
		for (int k = 0; k < 3; k++)
		{
			if (!any || x[k] < ext[k]) ext[k] = x[k];
			if (!any || x[k + 3] > ext[k + 3]) ext[k + 3] = x[k + 3];
		}
		any = 1;
	}
}

int DGNV8GetDimension(V8 *h) { return h->h.dim; }

int DGNV8GetElementIdArray(V8 *h, long long *ids)
{
	int n = 0;
	for (int i = 0; i < h->n; i++)
		if (!h->e[i]->deleted) { if (ids) ids[n] = h->e[i]->a.id; n++; }
	return n;
}

int DGNV8GetElementCount(V8 *h) { return DGNV8GetElementIdArray(h, NULL); }

Elem *DGNV8GetElement(V8 *h, long long id)
{
	for (int i = 0; i < h->n; i++)
		if (!h->e[i]->deleted && h->e[i]->a.id == id) return h->e[i];
	return NULL;
}

int DGNV8GetElementAttribs(Elem *e, const int *colors, Attribs *a)
{
	*a = e->a;
	a->rgbcolor = colors ? colors[e->a.color & 255] : 0;
	return 1;
}

int DGNV8GetElementDef(Elem *e, int *type, int *npts, int *nparts, double *ext)
{
	*type = e->type; *npts = points(e, NULL); *nparts = e->nparts > 1 ? e->nparts : 1;
	extents(e, ext);
	return 1;
}

int DGNV8GetElementGeometry(Elem *e, double *pts, int *ix)
{
	if (ix && e->nparts > 1) memcpy(ix, e->ix, e->nparts * sizeof(int));
	return points(e, pts);
}

Elem *DGNV8CreateElement(V8 *h, int type, int npts, const double *pts, int nparts, const int *ix, Attribs *a)
{
	Elem *e = calloc(1, sizeof(Elem));
	e->type = type;
	if (!setgeom(e, npts, pts, nparts, ix)) { free(e); return NULL; }
	e->a.id = h->h.nextid++;
	setattribs(e, a);
	addelem(h, e);
	return e;
}

int DGNV8UpdateElement(Elem *e, int npts, const double *pts, int nparts, const int *ix, Attribs *a)
{
	if (e->deleted || !setgeom(e, npts, pts, nparts, ix)) return 0;
	setattribs(e, a);
	return 1;
}

int DGNV8DeleteElement(Elem *e) { if (e->deleted) return 0; e->deleted = 1; return 1; }

/* Every pointer this stand-in hands out belongs to its file and goes with DGNV8CloseFile. */
void DGNV8FreePointer(void *p) { }

int DGNV8DesignFileIsV8(const char *name)
{
	char m[8] = { 0 };
	FILE *f = fopen(name, "rb");
	if (!f) return 0;
	int n = (int)fread(m, 1, 8, f);
	fclose(f);
	return n == 8 && !memcmp(m, MAGIC, 8);
}

int *DGNV8GetColorTable(V8 *h) { return h ? h->h.colors : NULL; }

int DGNV8GetColorPaletteRGB(const int *colors, int *rgb)
{
	if (!colors) return 0;
	memcpy(rgb, colors, 256 * sizeof(int));
	return 256;
}

/* PRJ: the systems are PROJ's EPSG geographic 2D and projected CRSs that are not deprecated. */
static PJ_CONTEXT *ctx;
static PROJ_CRS_INFO **crs;
static int ncrs;
static struct { int in, out; PJ *op; } ops[16];
static int nops;

static PJ_CONTEXT *context(void)
{
	if (!ctx) { ctx = proj_context_create(); proj_log_level(ctx, PJ_LOG_NONE); }
	return ctx;
}

static PROJ_CRS_INFO **systems(void)
{
	if (!crs)
	{
		PJ_TYPE types[] = { PJ_TYPE_GEOGRAPHIC_2D_CRS, PJ_TYPE_PROJECTED_CRS };
		PROJ_CRS_LIST_PARAMETERS *p = proj_get_crs_list_parameters_create();
		p->types = types; p->typesCount = 2; p->allow_deprecated = 0;
		crs = proj_get_crs_info_list_from_database(context(), "EPSG", p, &ncrs);
		proj_get_crs_list_parameters_destroy(p);
		int n = 0;
		for (int i = 0; crs && i < ncrs; i++)
			if (atoi(crs[i]->code) > 0 && atoi(crs[i]->code) <= 99999) crs[n++] = crs[i];
		ncrs = n;
	}
	return crs;
}

static PJ *operation(int in, int out)
{
	for (int i = 0; i < nops; i++)
		if (ops[i].in == in && ops[i].out == out) return ops[i].op;
	char a[32], b[32];
	sprintf(a, "EPSG:%d", in); sprintf(b, "EPSG:%d", out);
	PJ *p = proj_create_crs_to_crs(context(), a, b, NULL), *n = p ? proj_normalize_for_visualization(ctx, p) : NULL;
	proj_destroy(p);
	if (!n) return NULL;
	if (nops == 16)
		while (nops > 0) proj_destroy(ops[--nops].op);
	ops[nops].in = in; ops[nops].out = out; ops[nops++].op = n;
	return n;
}

int PRJAvailableSystemCount(void) { return systems() ? ncrs : 0; }

int PRJAvailableSystemInfo(int index, char *description)
{
	if (!systems() || index < 0 || index >= ncrs) { if (description) *description = 0; return 0; }
	if (description) { strncpy(description, crs[index]->name, 254); description[254] = 0; }
	return atoi(crs[index]->code);
}

/* The EPSG code of a system named as WKT names it, e.g. "ETRS_1989_UTM_Zone_30N"; 0 if none. */
int PRJAvailableSystemCode(const char *name)
{
	PJ_TYPE types[] = { PJ_TYPE_GEOGRAPHIC_2D_CRS, PJ_TYPE_PROJECTED_CRS };
	PJ_OBJ_LIST *l = name && *name ? proj_create_from_name(context(), NULL, name, types, 2, 0, 1, NULL) : NULL;
	PJ *p = l && proj_list_get_count(l) > 0 ? proj_list_get(ctx, l, 0) : NULL;
	const char *code = p ? proj_get_id_code(p, 0) : NULL;
	int r = code ? atoi(code) : 0;
	proj_destroy(p); proj_list_destroy(l);
	return r;
}

/* 1 for a geographic system, 2 for a projected one, 0 for another or an unknown code. */
int PRJTransformSystemType(int code)
{
	char s[32];
	sprintf(s, "EPSG:%d", code);
	PJ *p = proj_create(context(), s);
	PJ_TYPE t = p ? proj_get_type(p) : PJ_TYPE_UNKNOWN;
	proj_destroy(p);
	return t == PJ_TYPE_GEOGRAPHIC_2D_CRS || t == PJ_TYPE_GEOGRAPHIC_3D_CRS ? 1 : t == PJ_TYPE_PROJECTED_CRS ? 2 : 0;
}

static int transform(int in, int out, int n, double *x, double *y, double *z, size_t stride)
{
	PJ *p = operation(in, out);
	if (!p) return 0;
	proj_errno_reset(p);
	size_t done = proj_trans_generic(p, PJ_FWD, x, stride, n, y, stride, n, z, stride, n, NULL, 0, 0);
	for (int i = 0; i < n; i++)
		if (*(double *)((char *)x + i * stride) == HUGE_VAL) return 0;
	return done == (size_t)n && proj_errno(p) == 0;
}

int PRJTransformCoord(int in, int out, double *x, double *y, double *z) { return transform(in, out, 1, x, y, z, sizeof(double)); }
int PRJTransformArray(int in, int out, int n, double *x, double *y, double *z) { return transform(in, out, n, x, y, z, sizeof(double)); }
int PRJTransformVrtxs(int in, int out, int n, double *v) { return transform(in, out, n, v, v + 1, v + 2, 3 * sizeof(double)); }
