/* Stand-in for EdsNIFParse.framework/EdsNIFParse, the native setting-file parser that
 * DotnetEdsNIFParse/src/NIFParseWrap.cs P/Invokes (the real library is not to be had).
 * It keeps a tree of ref-counted containers whose shapes are fixed by the table below, writes the
 * tree as bytes of its own format, parses such bytes back, and gives an AES key/IV of its own.
 * A ref handed out by a Create or Get call carries one reference for the caller (EdsCfpRelease
 * drops it); a parent holds its own reference on each child it keeps.
 *
 * Byte format (little-endian uint32 fields): "NIFS", version 1, then the Root node.
 *   node  = shape id, then for every slot of the shape in descriptor order: slot id, data type,
 *           value: size + bytes | container: 0 or 1 + node | array: count + nodes
 * A node's shape id is written, so the Acts Mode slot keeps which sub-shape it holds. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

enum {
    OK = 0, ERR_TYPE_MISMATCH = 0xFF01, ERR_SIZE = 0xFF02, ERR_OBJECT_NOT_FOUND = 0xFF0B,
    ERR_NOT_EXIST_OBJECT = 0xFF0C, ERR_INVALID_PARAMETER = 0x60, ERR_DOMAIN_DESERIALIZE = 0x00100000
};
enum { T_BOOL = 1, T_STRING = 2, T_UINT32 = 9, T_UINT64 = 11, T_MAIN = 103, T_ARRAY = 104,
       T_BOOLC = 105, T_STRINGC = 106, T_BYTESC = 107, T_UINT32C = 108, T_UINT64C = 109 };

/* Container ids in the order of NIFParseWrap.ContainerID; ROOT is the top node (id 0).
 * The value ids follow from 26 on, numbered through the shapes in this order. */
enum { ROOT, HEAD, DATA, NSET, NWST, WSET, WNAB, IPV4, IPV6, ACTS, MODE, FTST, FTFS, FSFS, SFFS,
       PCST, PCHI, SPST, SMHI, SIMG, PRST, PRHI, PAST, PAHI, ISST, ISIF, NSHAPES };

/* Value slots (B bool, S string, Y bytes, U uint32, L uint64), then sub-container slots
 * (C container, A array). MODE is no shape of its own: the Acts slot that holds one sub-shape. */
typedef struct { const char *vals; const char *subt; int sub[3]; } Shape;
static const Shape shapes[NSHAPES] = {
    [ROOT] = { "", "CC", { HEAD, DATA } },
    [HEAD] = { "UUUUU", "" },
    [DATA] = { "", "C", { NSET } },
    [NSET] = { "SUUUU", "AA", { NWST, ACTS } },
    [NWST] = { "SUB", "CCC", { WSET, IPV4, IPV6 } },
    [WSET] = { "USUU", "C", { WNAB } },
    [WNAB] = { "UUUS", "" },
    [IPV4] = { "UYYYYYU", "" },
    [IPV6] = { "BBBSUSSSUUUU", "" },
    [ACTS] = { "SU", "C", { MODE } },
    [MODE] = { "", "" },
    [FTST] = { "U", "CCC", { FTFS, FSFS, SFFS } },
    [FTFS] = { "YSSSSUUUSUYSS", "" },
    [FSFS] = { "UU", "" },
    [SFFS] = { "USS", "" },
    [PCST] = { "", "C", { PCHI } },
    [PCHI] = { "YSY", "" },
    [SPST] = { "", "CC", { SMHI, SIMG } },
    [SMHI] = { "YSY", "" },
    [SIMG] = { "ULUUU", "" },
    [PRST] = { "", "C", { PRHI } },
    [PRHI] = { "YSY", "" },
    [PAST] = { "", "C", { PAHI } },
    [PAHI] = { "YSY", "" },
    [ISST] = { "", "C", { ISIF } },
    [ISIF] = { "UUUUUYUUU", "" },
};

typedef struct Node Node;
typedef struct { uint32_t size; unsigned char *data; Node *child; Node **items; uint32_t count; } Slot;
struct Node { int refs; int shape; int n; Slot slot[]; };

static int nvals(int s) { return (int)strlen(shapes[s].vals); }
static int nslots(int s) { return nvals(s) + (int)strlen(shapes[s].subt); }

static int slot_id(int s, int i)
{
    if (i >= nvals(s)) return shapes[s].sub[i - nvals(s)];
    int id = NSHAPES + i;
    for (int t = 0; t < s; t++) id += nvals(t);
    return id;
}

static char slot_kind(int s, int i) { return i < nvals(s) ? shapes[s].vals[i] : shapes[s].subt[i - nvals(s)]; }

static uint32_t kind_type(char k)
{
    switch (k) {
    case 'B': return T_BOOLC; case 'S': return T_STRINGC; case 'Y': return T_BYTESC;
    case 'U': return T_UINT32C; case 'L': return T_UINT64C; case 'C': return T_MAIN;
    default: return T_ARRAY;
    }
}

static int is_mode_shape(int s) { return s == FTST || s == PCST || s == SPST || s == PRST || s == PAST || s == ISST; }

/* Whether a node of shape s may sit in the container slot with id slot. */
static int allowed(int slot, int s) { return slot == MODE ? is_mode_shape(s) : s == slot; }

/* Index of the slot with this id (on Acts, a sub-shape id names the Mode slot), or -1. */
static int find(const Node *n, int id)
{
    for (int i = 0; i < n->n; i++)
        if (slot_id(n->shape, i) == id || (slot_id(n->shape, i) == MODE && is_mode_shape(id))) return i;
    return -1;
}

static Node *new_node(int s)
{
    Node *n = calloc(1, sizeof(Node) + sizeof(Slot) * nslots(s));
    n->refs = 1;
    n->shape = s;
    n->n = nslots(s);
    for (int i = 0; i < n->n; i++) {
        char k = slot_kind(s, i);
        n->slot[i].size = k == 'L' ? 8 : (k == 'U' || k == 'B') ? 4 : k == 'S' ? 1 : 0;
        n->slot[i].data = calloc(1, n->slot[i].size + 1);
    }
    return n;
}

static void release(Node *n)
{
    if (!n || --n->refs > 0) return;
    for (int i = 0; i < n->n; i++) {
        free(n->slot[i].data);
        release(n->slot[i].child);
        for (uint32_t j = 0; j < n->slot[i].count; j++) release(n->slot[i].items[j]);
        free(n->slot[i].items);
    }
    free(n);
}

static int value_ok(char k, const unsigned char *d, uint32_t size)
{
    if (k == 'U' || k == 'B') return size == 4;
    if (k == 'L') return size == 8;
    if (k == 'S') return size >= 1 && d[size - 1] == 0;
    return 1;
}

static int type_ok(char k, uint32_t t)
{
    switch (k) {
    case 'B': return t == T_BOOL || t == T_BOOLC || t == T_UINT32C;
    case 'U': return t == T_UINT32 || t == T_UINT32C;
    case 'L': return t == T_UINT64 || t == T_UINT64C;
    case 'S': return t == T_STRING || t == T_STRINGC;
    case 'Y': return t == T_BYTESC;
    default: return 0;
    }
}

static void put_value(Slot *sl, char k, const unsigned char *d, uint32_t size)
{
    free(sl->data);
    sl->data = calloc(1, size + 1);
    if (size) memcpy(sl->data, d, size);
    sl->size = size;
    if (k == 'B') { uint32_t v = (d[0] | d[1] | d[2] | d[3]) != 0; memcpy(sl->data, &v, 4); }
}

/* ---- serialize ---- */

static uint32_t put32(unsigned char *b, uint32_t p, uint32_t v)
{
    if (b) for (int i = 0; i < 4; i++) b[p + i] = (unsigned char)(v >> (8 * i));
    return p + 4;
}

/* Writes node n at b + p (or only counts when b is NULL); gives the position after it. */
static uint32_t ser(const Node *n, unsigned char *b, uint32_t p)
{
    p = put32(b, p, (uint32_t)n->shape);
    for (int i = 0; i < n->n; i++) {
        const Slot *sl = &n->slot[i];
        char k = slot_kind(n->shape, i);
        p = put32(b, p, (uint32_t)slot_id(n->shape, i));
        p = put32(b, p, kind_type(k));
        if (k == 'C') {
            p = put32(b, p, sl->child != NULL);
            if (sl->child) p = ser(sl->child, b, p);
        } else if (k == 'A') {
            p = put32(b, p, sl->count);
            for (uint32_t j = 0; j < sl->count; j++) p = ser(sl->items[j], b, p);
        } else {
            p = put32(b, p, sl->size);
            if (b && sl->size) memcpy(b + p, sl->data, sl->size);
            p += sl->size;
        }
    }
    return p;
}

static uint32_t slot_size(const Node *n, int i)
{
    const Slot *sl = &n->slot[i];
    char k = slot_kind(n->shape, i);
    uint32_t size = 0;
    if (k == 'C') return sl->child ? ser(sl->child, NULL, 0) : 0;
    if (k != 'A') return sl->size;
    for (uint32_t j = 0; j < sl->count; j++) size += ser(sl->items[j], NULL, 0);
    return size;
}

/* ---- parse ---- */

typedef struct { const unsigned char *b; uint32_t len, pos; int err; } Reader;

static void fail(Reader *r, int err) { if (!r->err) r->err = err; }

static uint32_t get32(Reader *r)
{
    if (r->err || r->len - r->pos < 4) { fail(r, ERR_SIZE); return 0; }
    const unsigned char *d = r->b + r->pos;
    r->pos += 4;
    return d[0] | (uint32_t)d[1] << 8 | (uint32_t)d[2] << 16 | (uint32_t)d[3] << 24;
}

/* Reads one node that is to sit in the slot with id slot (ROOT for the top node). */
static Node *parse(Reader *r, int slot)
{
    uint32_t s = get32(r);
    if (r->err) return NULL;
    if (s >= NSHAPES || !allowed(slot, (int)s)) { fail(r, ERR_TYPE_MISMATCH); return NULL; }
    Node *n = new_node((int)s);
    for (int i = 0; i < n->n && !r->err; i++) {
        Slot *sl = &n->slot[i];
        char k = slot_kind(n->shape, i);
        uint32_t id = get32(r), type = get32(r), count = get32(r);
        if (r->err) break;
        if (id != (uint32_t)slot_id(n->shape, i) || type != kind_type(k)) { fail(r, ERR_TYPE_MISMATCH); break; }
        if (k == 'C') {
            if (count > 1) fail(r, ERR_TYPE_MISMATCH);
            else if (count) sl->child = parse(r, (int)id);
        } else if (k == 'A') {
            if (count > (r->len - r->pos) / 4) { fail(r, ERR_SIZE); break; }
            sl->items = calloc(count + 1, sizeof(Node *));
            for (uint32_t j = 0; j < count && !r->err; j++)
                if ((sl->items[j] = parse(r, (int)id)) != NULL) sl->count = j + 1;
        } else if (count > r->len - r->pos) {
            fail(r, ERR_SIZE);
        } else if (!value_ok(k, r->b + r->pos, count)) {
            fail(r, ERR_TYPE_MISMATCH);
        } else {
            put_value(sl, k, r->b + r->pos, count);
            r->pos += count;
        }
    }
    if (r->err) { release(n); return NULL; }
    return n;
}

/* ---- exported calls ---- */

int EdsCfpInitialize(void) { return OK; }
int EdsCfpTerminate(void) { return OK; }

int EdsCfpRetain(Node *n)
{
    if (!n) return ERR_INVALID_PARAMETER;
    n->refs++;
    return OK;
}

int EdsCfpRelease(Node *n)
{
    if (!n) return ERR_INVALID_PARAMETER;
    release(n);
    return OK;
}

int EdsCfpCreateEmptyRef(int version, Node **out)
{
    (void)version;
    if (!out) return ERR_INVALID_PARAMETER;
    *out = new_node(ROOT);
    return OK;
}

int EdsCfpCreateRefFromUserBuffer(const unsigned char *buf, uint32_t size, Node **out)
{
    if (!out) return ERR_INVALID_PARAMETER;
    *out = NULL;
    if (!buf) return ERR_INVALID_PARAMETER;
    Reader r = { buf, size, 0, 0 };
    if (size < 8 || memcmp(buf, "NIFS", 4) != 0) return ERR_DOMAIN_DESERIALIZE | ERR_TYPE_MISMATCH;
    r.pos = 4;
    if (get32(&r) != 1) return ERR_DOMAIN_DESERIALIZE | ERR_TYPE_MISMATCH;
    Node *n = parse(&r, ROOT);
    if (n && r.pos != r.len) { release(n); fail(&r, ERR_SIZE); }
    if (r.err) return ERR_DOMAIN_DESERIALIZE | r.err;
    *out = n;
    return OK;
}

int EdsCfpGetSerializeSize(const Node *n, int32_t *out)
{
    if (!n || !out) return ERR_INVALID_PARAMETER;
    if (n->shape != ROOT) return ERR_TYPE_MISMATCH;
    *out = (int32_t)ser(n, NULL, 8);
    return OK;
}

int EdsCfpSerialize(const Node *n, unsigned char *out, int32_t size)
{
    if (!n || !out) return ERR_INVALID_PARAMETER;
    if (n->shape != ROOT) return ERR_TYPE_MISMATCH;
    if (size < 0 || (uint32_t)size < ser(n, NULL, 8)) return ERR_SIZE;
    memcpy(out, "NIFS", 4);
    put32(out, 4, 1);
    ser(n, out, 8);
    return OK;
}

int EdsCfpGetContainerDescCount(const Node *n, int *out)
{
    if (!n || !out) return ERR_INVALID_PARAMETER;
    *out = n->n;
    return OK;
}

int EdsCfpGetContainerDesc(const Node *n, uint32_t size, unsigned char *out)
{
    if (!n || !out) return ERR_INVALID_PARAMETER;
    if (size < 12u * (uint32_t)n->n) return ERR_SIZE;
    for (int i = 0; i < n->n; i++) {
        uint32_t desc[3] = { (uint32_t)slot_id(n->shape, i), slot_size(n, i), kind_type(slot_kind(n->shape, i)) };
        memcpy(out + 12 * i, desc, 12);
    }
    return OK;
}

/* Makes a detached node of shape s for the container slot id of parent. */
static int create(const Node *parent, int id, Node **out, int s)
{
    if (!parent || !out) return ERR_INVALID_PARAMETER;
    *out = NULL;
    int i = find(parent, id);
    if (i < 0 || strchr("CA", slot_kind(parent->shape, i)) == NULL) return ERR_OBJECT_NOT_FOUND;
    if (s < 0 || s >= NSHAPES || !allowed(slot_id(parent->shape, i), s)) return ERR_TYPE_MISMATCH;
    *out = new_node(s);
    return OK;
}

int EdsCfpCreateContainer(const Node *parent, int id, Node **out) { return create(parent, id, out, id); }

int EdsCfpCreateContainerWithSubID(const Node *parent, int id, Node **out, int subID) { return create(parent, id, out, subID); }

/* Finds the container slot id of n and checks it is of kind k ('C' or 'A'). */
static int container_slot(const Node *n, int id, char k, int *index)
{
    if (!n) return ERR_INVALID_PARAMETER;
    int i = find(n, id);
    if (i < 0 || strchr("CA", slot_kind(n->shape, i)) == NULL) return ERR_OBJECT_NOT_FOUND;
    if (slot_kind(n->shape, i) != k) return ERR_TYPE_MISMATCH;
    *index = i;
    return OK;
}

int EdsCfpSetContainer(Node *parent, int id, Node *child)
{
    int i, err = container_slot(parent, id, 'C', &i);
    if (err) return err;
    if (child && !allowed(slot_id(parent->shape, i), child->shape)) return ERR_TYPE_MISMATCH;
    if (child) child->refs++;
    release(parent->slot[i].child);
    parent->slot[i].child = child;
    return OK;
}

int EdsCfpSetContainerAtIndex(Node *parent, int id, int32_t index, Node *child)
{
    int i, err = container_slot(parent, id, 'A', &i);
    if (err) return err;
    Slot *sl = &parent->slot[i];
    if (!child) return ERR_INVALID_PARAMETER;
    if (child->shape != id) return ERR_TYPE_MISMATCH;
    if (index < 0 || (uint32_t)index > sl->count) return ERR_NOT_EXIST_OBJECT;
    child->refs++;
    if ((uint32_t)index == sl->count) {
        sl->items = realloc(sl->items, sizeof(Node *) * (sl->count + 1));
        sl->items[sl->count++] = child;
    } else {
        release(sl->items[index]);
        sl->items[index] = child;
    }
    return OK;
}

int EdsCfpGetContainer(const Node *parent, int id, Node **out)
{
    if (!out) return ERR_INVALID_PARAMETER;
    *out = NULL;
    int i, err = container_slot(parent, id, 'C', &i);
    if (err) return err;
    if ((*out = parent->slot[i].child) != NULL) (*out)->refs++;
    return OK;
}

int EdsCfpGetContainerAtIndex(const Node *parent, int id, int32_t index, Node **out)
{
    if (!out) return ERR_INVALID_PARAMETER;
    *out = NULL;
    int i, err = container_slot(parent, id, 'A', &i);
    if (err) return err;
    if (index < 0 || (uint32_t)index >= parent->slot[i].count) return ERR_NOT_EXIST_OBJECT;
    *out = parent->slot[i].items[index];
    (*out)->refs++;
    return OK;
}

/* Finds the value slot id of n and checks type/size against it. */
static int value_slot(const Node *n, int id, uint32_t type, uint32_t size, int *index)
{
    if (!n) return ERR_INVALID_PARAMETER;
    int i = find(n, id);
    if (i < 0 || strchr("CA", slot_kind(n->shape, i)) != NULL) return ERR_OBJECT_NOT_FOUND;
    char k = slot_kind(n->shape, i);
    if (!type_ok(k, type)) return ERR_TYPE_MISMATCH;
    if ((k == 'U' || k == 'B') && size != 4) return ERR_SIZE;
    if (k == 'L' && size != 8) return ERR_SIZE;
    *index = i;
    return OK;
}

int EdsCfpGetContainerData(const Node *n, int id, uint32_t type, uint32_t size, unsigned char *out)
{
    int i, err = value_slot(n, id, type, size, &i);
    if (err) return err;
    const Slot *sl = &n->slot[i];
    if (size < sl->size) return ERR_SIZE;
    if (size && !out) return ERR_INVALID_PARAMETER;
    if (size) {
        memcpy(out, sl->data, sl->size);
        memset(out + sl->size, 0, size - sl->size);
    }
    return OK;
}

int EdsCfpSetContainerData(Node *n, int id, uint32_t type, uint32_t size, const unsigned char *data)
{
    int i, err = value_slot(n, id, type, size, &i);
    if (err) return err;
    if (size && !data) return ERR_INVALID_PARAMETER;
    char k = slot_kind(n->shape, i);
    if (!value_ok(k, data, size)) return ERR_SIZE;
    put_value(&n->slot[i], k, data, size);
    return OK;
}

int EdsCfpGetContainerDataType(const Node *n, int id, uint32_t *out)
{
    if (!n || !out) return ERR_INVALID_PARAMETER;
    int i = find(n, id);
    if (i < 0) return ERR_OBJECT_NOT_FOUND;
    *out = kind_type(slot_kind(n->shape, i));
    return OK;
}

int EdsCfpGetContainerDataSize(const Node *n, int id, uint32_t *out)
{
    if (!n || !out) return ERR_INVALID_PARAMETER;
    int i = find(n, id);
    if (i < 0) return ERR_OBJECT_NOT_FOUND;
    *out = slot_size(n, i);
    return OK;
}

/* A key and IV of this stand-in's own: xorshift bytes from a hash of a fixed label. */
int EdsCfpGetAESKey(unsigned char *key, unsigned char *iv)
{
    if (!key || !iv) return ERR_INVALID_PARAMETER;
    uint32_t x = 2166136261u;
    for (const char *c = "EdsNIFParse stand-in"; *c; c++) x = (x ^ (unsigned char)*c) * 16777619u;
    for (int i = 0; i < 32; i++) {
        x ^= x << 13; x ^= x >> 17; x ^= x << 5;
        (i < 16 ? key : iv)[i % 16] = (unsigned char)(x >> 24);
    }
    return OK;
}
