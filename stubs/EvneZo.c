/*
 * EvneZo.c: a plain stand-in for EvneZo.dll, the DGN V7 library that cDgnFileIO calls and that
 * cannot be had here. It is not MicroStation's format: a design file is kept in this stand-in's
 * own simple layout, a header (tag "EVNZDGN7", dimension, units, global origin, colour table)
 * followed by element records (type, level, colour, style, weight, points, text, cell name,
 * attribute linkages, deleted flag, and how many following records are its components).
 * Points are stored in master units, snapped to the file's units of resolution around the origin.
 * Built by test.sh with gcc into libEvneZo.so beside LORVETEC.dll; stdcall is the plain C
 * convention here.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <math.h>

#define MAGIC		"EVNZDGN7"
#define MARK		0x4D4C45
#define T_CELL		2
#define T_LINE		3
#define T_LSTR		4
#define T_SHAPE		6
#define T_CHAIN		12
#define T_CSHAPE	14
#define T_ELLIPSE	15
#define T_ARC		16
#define T_TEXT		17
#define T_HOLES		99
#define F_UNITS		1
#define F_ORIGIN	2
#define F_COLORS	4
#define F_WHOLE		8

typedef struct { char magic[8]; int dim, subPerMaster, uorPerSub, pad; double origin[3]; char units[2][4]; int colors[256]; } Header;
typedef struct {
	int mark, type, deleted, ncomp;		/* ncomp: records that follow and belong to this one */
	int level, color, style, weight, flags, font, just, npts, nattr, ntext;
	double height, rotation, xscale, yscale, axes[2], angles[2];	/* arcs: axes, start and sweep (degrees) */
	char name[32];
} Rec;
typedef struct Elem {
	Rec r; double *pts; unsigned char *attr; char *text; long fpos;
	int nsub; struct Elem *sub;			/* components read with it */
	int ng, ngparts, *gix; double *g;	/* its geometry as cDgnFileIO reads it */
} Elem;
typedef struct { FILE *f; Header h; long pos; } DGN;

void DGNClose(DGN *h);

static void defcolors(int *c)
{
	static const int base[8] = { 0xFFFFFF, 0xFF0000, 0x00FF00, 0x0000FF, 0x00FFFF, 0xFF00FF, 0x007FFF, 0xFFFF00 };
	for (int i = 0; i < 256; i++)
		c[i] = i < 8 ? base[i] : ((i * 37 % 256) | (i * 91 % 256) << 8 | (i * 53 % 256) << 16);
}

static double prec(DGN *h) { return (double)h->h.subPerMaster * h->h.uorPerSub; }

static void snap(DGN *h, double *p, int n)
{
	double d = prec(h);
	for (int i = 0; i < 3 * n && d > 0; i++)
		p[i] = h->h.origin[i % 3] + floor((p[i] - h->h.origin[i % 3]) * d + 0.5) / d;
}

static int readrec(FILE *f, long pos, Rec *r)
{
	return fseek(f, pos, SEEK_SET) == 0 && fread(r, sizeof(Rec), 1, f) == 1 && r->mark == MARK;
}

static long recsize(const Rec *r) { return sizeof(Rec) + r->npts * 24L + r->nattr + r->ntext; }

/* The position after the element at pos and all its components, or -1. */
static long skip(FILE *f, long pos)
{
	Rec r;
	if (!readrec(f, pos, &r)) return -1;
	int n = r.ncomp;
	for (pos += recsize(&r); n-- > 0; pos += recsize(&r))
		if (!readrec(f, pos, &r)) return -1;
	return pos;
}

static Elem *newelem(int type, int n, const double *p)
{
	Elem *e = calloc(1, sizeof(Elem));
	e->r.mark = MARK; e->r.type = type; e->r.npts = n; e->r.xscale = e->r.yscale = 1; e->fpos = -1;
	if (n > 0) { e->pts = malloc(n * 24); memcpy(e->pts, p, n * 24); }
	return e;
}

static int loadelem(FILE *f, long pos, Elem *e)
{
	memset(e, 0, sizeof(Elem));
	if (!readrec(f, pos, &e->r)) return 0;
	e->fpos = pos;
	e->pts = malloc(e->r.npts * 24 + 1); e->attr = malloc(e->r.nattr + 1); e->text = calloc(e->r.ntext + 1, 1);
	return fread(e->pts, 24, e->r.npts, f) == (size_t)e->r.npts && fread(e->attr, 1, e->r.nattr, f) == (size_t)e->r.nattr
		&& fread(e->text, 1, e->r.ntext, f) == (size_t)e->r.ntext;
}

static void freeelem(Elem *e)
{
	for (int i = 0; i < e->nsub; i++) freeelem(&e->sub[i]);
	free(e->sub); free(e->pts); free(e->attr); free(e->text); free(e->g); free(e->gix);
}

/* Appends the points of line elements, leaving out a joint repeated by the next one. */
static int addline(Elem *e, int n, double *g)
{
	for (int i = 0; i < e->r.npts; i++)
	{
		double *p = e->pts + 3 * i;
		if (i == 0 && n > 0 && !memcmp(g + 3 * (n - 1), p, 24)) continue;
		memcpy(g + 3 * n++, p, 24);
	}
	return n;
}

static int stroke(const Rec *r, const double *c, double *g)
{
	double a0 = r->angles[0], sw = r->type == T_ELLIPSE ? 360 : fmax(-360, fmin(360, r->angles[1])), ro = r->rotation * M_PI / 180;
	int n = (int)ceil(fabs(sw) * 72 / 360);
	if (n < 2) n = 2;
	for (int i = 0; i <= n; i++)
	{
		double a = (a0 + sw * i / n) * M_PI / 180, x = r->axes[0] * cos(a), y = r->axes[1] * sin(a);
		g[3 * i] = c[0] + x * cos(ro) - y * sin(ro); g[3 * i + 1] = c[1] + x * sin(ro) + y * cos(ro); g[3 * i + 2] = c[2];
	}
	if (r->type == T_ELLIPSE) memcpy(g + 3 * n, g, 24);
	return n + 1;
}

/* Builds the geometry cDgnFileIO reads: points, and the end of each part. */
static void geometry(Elem *e)
{
	int total = e->r.npts + 80;
	for (int i = 0; i < e->nsub; i++) total += e->sub[i].r.npts;
	e->g = malloc(total * 24); e->gix = malloc((e->nsub + 1) * sizeof(int)); e->ngparts = 1;
	switch (e->r.type)
	{
		case T_ARC: case T_ELLIPSE: e->ng = e->r.npts ? stroke(&e->r, e->pts, e->g) : 0; break;
		case T_CHAIN: case T_CSHAPE:
			for (int i = 0; i < e->nsub; i++) e->ng = addline(&e->sub[i], e->ng, e->g);
			break;
		case T_CELL:
			if (e->r.name[0]) { memcpy(e->g, e->pts, 24); e->ng = e->r.npts > 0; break; }
			e->ngparts = 0;
			for (int i = 0; i < e->nsub; i++)
			{
				int n = (e->sub[i].r.type == T_CHAIN || e->sub[i].r.type == T_CSHAPE) ? e->sub[i].r.ncomp : 0;
				if (n == 0) e->ng = addline(&e->sub[i], e->ng, e->g);
				for (int k = 1; k <= n && i + k < e->nsub; k++)
					e->ng = addline(&e->sub[i + k], e->ng, e->g);
				e->gix[e->ngparts++] = e->ng;
				i += n;
			}
			break;
		default:
			memcpy(e->g, e->pts, e->r.npts * 24); e->ng = e->r.npts;
			if (e->r.type == T_LINE && e->ng == 2 && !memcmp(e->pts, e->pts + 3, 24)) e->ng = 1;
	}
	if (e->ngparts == 1) e->gix[0] = e->ng;
}

static void extents(Elem *e, double *x)
{
	for (int k = 0; k < 3; k++) { x[k] = e->ng ? e->g[k] : 0; x[k + 3] = x[k]; }
	for (int i = 1; i < e->ng; i++)
		for (int k = 0; k < 3; k++)
		{
			double v = e->g[3 * i + k];
			if (v < x[k]) x[k] = v;
			if (v > x[k + 3]) x[k + 3] = v;
		}
}

static Elem *readelem(DGN *h, long pos)
{
	Elem *e = malloc(sizeof(Elem));
	if (!loadelem(h->f, pos, e) || e->r.deleted) { freeelem(e); free(e); return NULL; }
	pos += recsize(&e->r);
	e->sub = calloc(e->r.ncomp + 1, sizeof(Elem));
	while (e->nsub < e->r.ncomp)
	{
		int ok = loadelem(h->f, pos, &e->sub[e->nsub]);
		pos += recsize(&e->sub[e->nsub++].r);
		if (!ok) { freeelem(e); free(e); return NULL; }
	}
	h->pos = pos;
	geometry(e);
	return e;
}

/* Calls fn on each element that is not deleted, in file order; returns how many there are. */
static int scan(DGN *h, void (*fn)(DGN *, long, void *), void *arg)
{
	Rec r; int n = 0; long at = h->pos;
	for (long pos = sizeof(Header); pos > 0 && readrec(h->f, pos, &r); pos = skip(h->f, pos))
		if (!r.deleted) { if (fn) fn(h, pos, arg); n++; }
	h->pos = at;
	return n;
}

/* Links: words in fours (tagId, tagVal, tagSet, tagProp); the reserved ones (feature when tagProp
   is 2, mslink with its table otherwise) carry their value in the next two words, low word first. */
static int link(Elem *e, int feature, int *value, int *set)
{
	int n = e->r.nattr / 2;
	unsigned w[n + 1];
	for (int i = 0; i < n; i++) w[i] = e->attr[2 * i] | e->attr[2 * i + 1] << 8;
	for (int i = 0; i + 3 < n;)
	{
		if ((w[i] & 0x1000) && (w[i + 1] == 0x6091 || w[i + 1] == 0x1971 || w[i + 1] == 0x3948 || w[i + 1] == 0x71F3
			|| w[i + 1] == 0x5E62) && w[i + 2] == 0x0F81)
		{
			if (i + 5 < n && (w[i + 3] == 2) == feature) { *value = (int)(w[i + 4] | w[i + 5] << 16); *set = w[i + 3]; return 1; }
			i += 8;
		}
		else i += 4;
	}
	return 0;
}

DGN *DGNOpen(const char *name, int update)
{
	DGN *h = calloc(1, sizeof(DGN));
	h->f = fopen(name, update ? "r+b" : "rb");
	if (!h->f || fread(&h->h, sizeof(Header), 1, h->f) != 1 || memcmp(h->h.magic, MAGIC, 8))
	{
		if (h->f) fclose(h->f);
		free(h);
		return NULL;
	}
	h->pos = sizeof(Header);
	return h;
}

DGN *DGNCreate(const char *name, const char *seed, int flags, double ox, double oy, double oz,
			   int subPerMaster, int uorPerSub, const char *master, const char *sub)
{
	DGN *s = DGNOpen(seed, 0);
	if (!s) return NULL;
	FILE *f = fopen(name, "w+b");
	if (!f) { DGNClose(s); return NULL; }
	Header hd = s->h;
	if (!(flags & F_UNITS))
	{
		hd.subPerMaster = subPerMaster; hd.uorPerSub = uorPerSub;
		strncpy(hd.units[0], master ? master : "", 3); strncpy(hd.units[1], sub ? sub : "", 3);
	}
	if (!(flags & F_ORIGIN)) { hd.origin[0] = ox; hd.origin[1] = oy; hd.origin[2] = oz; }
	if (!(flags & (F_COLORS | F_WHOLE))) defcolors(hd.colors);
	fwrite(&hd, sizeof(Header), 1, f);
	if (flags & F_WHOLE)
	{
		char buf[8192]; size_t n;
		fseek(s->f, sizeof(Header), SEEK_SET);
		while ((n = fread(buf, 1, sizeof buf, s->f)) > 0) fwrite(buf, 1, n, f);
	}
	DGNClose(s);
	fflush(f);
	DGN *h = calloc(1, sizeof(DGN));
	h->f = f; h->h = hd; h->pos = sizeof(Header);
	return h;
}

void DGNClose(DGN *h) { if (h) { fclose(h->f); free(h); } }

static void addext(DGN *h, long pos, void *arg)
{
	double *x = arg, e[6];
	Elem *el = readelem(h, pos);
	if (!el) return;
	extents(el, e);
	for (int k = 0; k < 3 && el->ng; k++)
	{
		if (x[6] == 0 || e[k] < x[k]) x[k] = e[k];
		if (x[6] == 0 || e[k + 3] > x[k + 3]) x[k + 3] = e[k + 3];
	}
	if (el->ng) x[6] = 1;
	freeelem(el); free(el);
}

void DGNGetExtents(DGN *h, double *ext)
{
	double x[7] = { 0 };
	scan(h, addext, x);
	memcpy(ext, x, 6 * sizeof(double));
}

int DGNGetDimension(DGN *h) { return h->h.dim; }
int DGNGetOrigin(DGN *h, double *o) { memcpy(o, h->h.origin, 24); return 1; }
double DGNGetPrecision(DGN *h) { return prec(h); }
int DGNGetColorRGB(DGN *h, int i) { return h->h.colors[i & 255]; }
int DGNGetElementCount(DGN *h) { return scan(h, NULL, NULL); }

static void addpos(DGN *h, long pos, void *arg) { int **p = arg; *(*p)++ = (int)pos; }
int DGNGetIposArray(DGN *h, int *fpos) { return scan(h, addpos, &fpos); }

int DGNGotoElement(DGN *h, int fpos)
{
	Rec r;
	if (fpos < (int)sizeof(Header) || !readrec(h->f, fpos, &r) || r.deleted) return 0;
	h->pos = fpos;
	return 1;
}

Elem *DGNReadElement2(DGN *h) { return readelem(h, h->pos); }
Elem *DGNReadElementHeader(DGN *h) { return readelem(h, h->pos); }
int DGNFreeElement(DGN *h, Elem *e) { if (e) { freeelem(e); free(e); } return 1; }

int DGNReadElementExtents(DGN *h, Elem *e, double *ext) { if (!e || !e->ng) return 0; extents(e, ext); return 1; }
int DGNReadElementFeature(DGN *h, Elem *e) { int v, s; return link(e, 1, &v, &s) ? v : -9999; }
int DGNReadElementMslink(DGN *h, Elem *e) { int v, s; return link(e, 0, &v, &s) ? v : 0; }
int DGNReadElementMstable(DGN *h, Elem *e) { int v, s; return link(e, 0, &v, &s) ? s : -9999; }
int DGNReadElementAttrCount(DGN *h, Elem *e) { return e->r.nattr / 2; }

int DGNReadElementAttributes2(DGN *h, Elem *e, int *w)
{
	for (int i = 0; i < e->r.nattr / 2; i++) w[i] = e->attr[2 * i] | e->attr[2 * i + 1] << 8;
	return e->r.nattr / 2;
}

int DGNGetElementDef(DGN *h, Elem *e, int *type, int *npts, int *nparts)
{
	int t = e->r.type, holes = e->nsub > 0;
	for (int i = 0; i < e->nsub; i++)
		if (e->sub[i].r.type == T_CHAIN) holes = 0;
	*type = t == T_LSTR ? T_LINE : t == T_SHAPE ? T_CSHAPE : t != T_CELL || e->r.name[0] ? t : holes ? T_HOLES : T_CHAIN;
	*npts = e->ng; *nparts = e->ngparts;
	return 1;
}

int DGNGetElementGeometry(DGN *h, Elem *e, double *pts, int *ix)
{
	memcpy(pts, e->g, e->ng * 24);
	if (ix) memcpy(ix, e->gix, e->ngparts * sizeof(int));
	return e->ng;
}

int DGNGetElementFpos(Elem *e) { return (int)e->fpos; }
int DGNGetElementLevel(DGN *h, Elem *e) { return e->r.level; }
int DGNGetElementColor(DGN *h, Elem *e) { return e->r.color; }
int DGNGetElementStyle(DGN *h, Elem *e) { return e->r.style; }
int DGNGetElementWeight(DGN *h, Elem *e) { return e->r.weight; }
int DGNGetElementFontID(Elem *e) { return e->r.font; }
int DGNGetElementJustification(Elem *e) { return e->r.just; }
double DGNGetElementRotation(Elem *e) { return e->r.rotation; }
double DGNGetElementHeight(Elem *e) { return e->r.height; }
const char *DGNGetElementCellName(Elem *e) { return e->r.name; }
const char *DGNGetElementText(Elem *e) { return e->text ? e->text : ""; }

int DGNGetElementCellScale(Elem *e, double *x, double *y)
{
	if (e->r.type != T_CELL) return 0;
	*x = e->r.xscale; *y = e->r.yscale;
	return 1;
}

int DGNUpdateElemCore(DGN *h, Elem *e, int level, int group, int color, int weight, int style)
{
	e->r.level = level; e->r.color = color; e->r.weight = weight; e->r.style = style;
	return 1;
}

Elem *DGNCreateMultiPointElem(DGN *h, int type, int n, const double *pts)
{
	Elem *e = newelem(type, n, pts);
	snap(h, e->pts, n);
	return e;
}

Elem *DGNAddRawAttrLink(DGN *h, Elem *e, int n, const unsigned char *data)
{
	e->attr = realloc(e->attr, e->r.nattr + n);
	memcpy(e->attr + e->r.nattr, data, n);
	e->r.nattr += n;
	return e;
}

Elem *DGNCreateComplexHeaderFromGroup(DGN *h, int type, int surface, int n, Elem **elems)
{
	Elem *e = newelem(type, 0, NULL);
	e->r.ncomp = n; e->r.flags = surface;
	return e;
}

Elem *DGNCreateComplexCellFromGroup(DGN *h, const char *name, int n, Elem **elems)
{
	int i = 0;
	while (i < n && elems[i]->r.npts == 0) i++;
	Elem *e = newelem(T_CELL, i < n, i < n ? elems[i]->pts : NULL);
	e->r.ncomp = n;
	strncpy(e->r.name, name ? name : "", sizeof e->r.name - 1);
	return e;
}

Elem *DGNCreateTextElem2(DGN *h, const char *text, int font, int just, double height, double rotation,
						 double x, double y, double z)
{
	double p[3] = { x, y, z };
	Elem *e = DGNCreateMultiPointElem(h, T_TEXT, 1, p);
	e->r.font = font; e->r.just = just; e->r.height = height; e->r.rotation = rotation;
	e->r.ntext = (int)strlen(text ? text : "");
	e->text = strdup(text ? text : "");
	return e;
}

Elem *DGNCreateArcElem2(DGN *h, int type, double x, double y, double z, double primary, double secondary,
						double start, double sweep, double rotation)
{
	double p[3] = { x, y, z };
	Elem *e = DGNCreateMultiPointElem(h, type, 1, p);
	e->r.axes[0] = primary; e->r.axes[1] = secondary; e->r.angles[0] = start; e->r.angles[1] = sweep;
	e->r.rotation = rotation;
	return e;
}

int DGNWriteElement2(DGN *h, Elem *e)
{
	if (fseek(h->f, 0, SEEK_END)) return -1;
	long pos = ftell(h->f);
	e->r.deleted = 0;
	if (fwrite(&e->r, sizeof(Rec), 1, h->f) != 1 || fwrite(e->pts, 24, e->r.npts, h->f) != (size_t)e->r.npts
		|| fwrite(e->attr, 1, e->r.nattr, h->f) != (size_t)e->r.nattr || fwrite(e->text, 1, e->r.ntext, h->f) != (size_t)e->r.ntext)
		return -1;
	fflush(h->f);
	return (int)(e->fpos = pos);
}

int DGNDeleteElement2(DGN *h, int fpos)
{
	Rec r;
	if (fpos < (int)sizeof(Header) || !readrec(h->f, fpos, &r) || r.deleted) return 0;
	long pos = fpos;
	for (int n = r.ncomp + 1; n-- > 0 && readrec(h->f, pos, &r); pos += recsize(&r))
	{
		r.deleted = 1;
		fseek(h->f, pos, SEEK_SET);
		if (fwrite(&r, sizeof(Rec), 1, h->f) != 1) return 0;
	}
	fflush(h->f);
	return 1;
}

int DGNGetColorPaletteRGB(DGN *h, int *colors) { memcpy(colors, h->h.colors, sizeof h->h.colors); return 256; }
