/*
 * Stand-in for Canon's camera SDK (CDSDK.dll), which drives a camera over USB on Windows and
 * cannot be had here. Built as libCDSDK.so beside GetCanon.exe, where Mono finds it for
 * [DllImport("CDSDK.dll")]. It exports the functions that src/CanonSDK/cdAPI.cs declares, with
 * the structs of src/CanonSDK/cdStruct.cs, and plays one camera whose memory card is the folder
 * named by the environment variable CDSDK_CAMERA.
 *
 * The card: the entries of that folder are its items; the files in the subfolders of its DCIM
 * folder are its image items. A .WAV that shares its base name with another file is that item's
 * voice note, a .THM its thumbnail; .AVI and .MOV are movies, anything else a picture. A file
 * with no owner write bit is protected. Removing the folder while the camera is open sends the
 * shutdown event.
 */
#include <dirent.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <unistd.h>

#define cdOK                      0x000
#define cdHANDLE_NOT_FOUND        0x0C0000F2
#define cdPROTECTION_VIOLATION    0x0C000009
#define cdINVALID_PARAMETER       96
#define cdINVALID_HANDLE          97
#define cdINVALID_POINTER         98

#define cdEVENT_SEVERITY_SHUTDOWN 0x00040000
#define cdITEM_TYPE_SUB_FOLDER    1
#define cdITEM_TYPE_IMAGE_ITEM    2
#define cdITEM_TYPE_FILE          3
#define cdMEMTYPE_FILE            0
#define cdIMG_PROP_ROTATION_ANGLE 0x08001800
#define cdPROGRESS_TRANSFERRING   1

typedef uint32_t cdError;
typedef uint32_t cdHandle;

typedef struct {
	uint16_t Size, MajorVersion, MinorVersion, ReleaseVersion;
	char chVersion[32];
} cdVersionInfo;

typedef struct {
	uint32_t SourceType, rsrvd;
	char Name[64];
	char NameInOS[64];
	uint32_t PortType;
	struct { uint32_t DataType; uint16_t DeviceInternalName[128]; } STI;
	struct { uint32_t DataType; char szLaunchedDeviceName[512]; } WIA;
	struct { uint32_t ModelID; char szLaunchedDeviceName[76]; } rsrvdPort;
} cdSourceInfo;

typedef struct {
	uint16_t HWtype;
	int32_t isRemoveable;
	uint64_t TotalSpace, FreeSpace;
	char Name[64];
} cdVolumeInfo;

typedef struct {
	uint32_t Type, Attributes, TimeStamp;
	char Name[512];
	uint32_t Size, numThumbnail, numPicture, numMovie, numSound;
} cdItemInfo;

typedef struct {
	uint32_t Type;
	struct { char *lpszFileName; } u;
} cdStgMedium;

typedef uint32_t (*cdEventCallbackFunction)(uint32_t EventID, const char *pData, uint32_t DataSize, uint32_t Context);
typedef void (*cdProgressCallbackFunction)(uint32_t Progress, uint16_t Status, uint32_t Context);

/* What a handle stands for. */
enum { K_FREE, K_ENUM, K_SOURCE, K_VOLUME, K_ITEM, K_IMAGE, K_DATA };

/* Watches an open source's card folder from a thread of its own. */
typedef struct {
	char *path;
	cdEventCallbackFunction callback;
	uint32_t context;
	volatile int stop;
	pthread_t thread;
} Watcher;

typedef struct {
	int kind;
	char *path;           /* the folder or file it stands for */
	char *sound, *thumb;  /* an image item's voice note and thumbnail, or NULL */
	int movie;            /* an image item that is a movie */
	cdHandle *list;       /* an enumerator's handles */
	uint32_t count, pos;
	Watcher *watcher;     /* an open source's */
} Obj;

static Obj *objs;
static uint32_t nobjs;

static Obj *get(cdHandle h, int kind)
{
	if (h == 0 || h > nobjs || objs[h - 1].kind == K_FREE)
		return NULL;
	if (kind != K_FREE && objs[h - 1].kind != kind)
		return NULL;
	return &objs[h - 1];
}

static cdHandle add(int kind, const char *path)
{
	objs = realloc(objs, (nobjs + 1) * sizeof(Obj));
	memset(&objs[nobjs], 0, sizeof(Obj));
	objs[nobjs].kind = kind;
	objs[nobjs].path = path ? strdup(path) : NULL;
	return ++nobjs;
}

/* Items and data keep one handle a path, so that enumerating again hands out the same ones. */
static cdHandle find_or_add(int kind, const char *path)
{
	uint32_t i;
	for (i = 0; i < nobjs; i++)
		if (objs[i].kind == kind && strcmp(objs[i].path, path) == 0)
			return i + 1;
	return add(kind, path);
}

static void stop_watcher(Obj *o)
{
	if (!o->watcher)
		return;
	o->watcher->stop = 1;
	pthread_join(o->watcher->thread, NULL);
	free(o->watcher->path);
	free(o->watcher);
	o->watcher = NULL;
}

static void release(cdHandle h)
{
	Obj *o = &objs[h - 1];
	stop_watcher(o);
	free(o->path);
	free(o->sound);
	free(o->thumb);
	free(o->list);
	memset(o, 0, sizeof(Obj));
}

/* Takes handles, not pointers: adding a handle may move the table. */
static void enum_push(cdHandle hEnum, cdHandle h)
{
	Obj *e = &objs[hEnum - 1];
	e->list = realloc(e->list, (e->count + 1) * sizeof(cdHandle));
	e->list[e->count++] = h;
}

static cdError enum_next(cdHandle hEnum, cdHandle *ph)
{
	Obj *e = get(hEnum, K_ENUM);
	if (!e)
		return cdINVALID_HANDLE;
	if (!ph)
		return cdINVALID_POINTER;
	if (e->pos >= e->count)
		return cdHANDLE_NOT_FOUND;
	*ph = e->list[e->pos++];
	return cdOK;
}

static cdError enum_release(cdHandle hEnum)
{
	if (!get(hEnum, K_ENUM))
		return cdINVALID_HANDLE;
	release(hEnum);
	return cdOK;
}

static char *join(const char *dir, const char *name)
{
	char *p = malloc(strlen(dir) + strlen(name) + 2);
	sprintf(p, "%s/%s", dir, name);
	return p;
}

static const char *base_name(const char *path)
{
	const char *s = strrchr(path, '/');
	return s ? s + 1 : path;
}

static int is_dir(const char *path)
{
	struct stat st;
	return stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

/* The card folder as the environment names it now, without a trailing slash. */
static char *card_folder(void)
{
	const char *env = getenv("CDSDK_CAMERA");
	char *p;
	size_t n;
	if (!env || !*env)
		return NULL;
	p = strdup(env);
	n = strlen(p);
	while (n > 1 && p[n - 1] == '/')
		p[--n] = 0;
	return p;
}

static int by_name(const struct dirent **a, const struct dirent **b)
{
	return strcmp((*a)->d_name, (*b)->d_name);
}

static int not_dot(const struct dirent *d)
{
	return d->d_name[0] != '.';
}

static const char *extension(const char *name)
{
	const char *dot = strrchr(name, '.');
	return dot ? dot : "";
}

static int same_base(const char *a, const char *b)
{
	size_t la = strlen(a) - strlen(extension(a)), lb = strlen(b) - strlen(extension(b));
	return la == lb && strncmp(a, b, la) == 0;
}

/* A voice note or a thumbnail, which belongs to the file of the same base name. */
static int is_note(const char *name)
{
	return strcasecmp(extension(name), ".WAV") == 0 || strcasecmp(extension(name), ".THM") == 0;
}

static int has_owner(struct dirent **names, int n, int i)
{
	int j;
	for (j = 0; j < n; j++)
		if (j != i && same_base(names[i]->d_name, names[j]->d_name) && !is_note(names[j]->d_name))
			return 1;
	return 0;
}

/* Adds the image items of one DCIM subfolder to the enumerator. */
static void add_image_items(cdHandle hEnum, const char *folder)
{
	struct dirent **names;
	int n = scandir(folder, &names, not_dot, by_name), i, j;
	for (i = 0; i < n; i++) {
		const char *name = names[i]->d_name, *ext = extension(name);
		char *path = join(folder, name);
		if (!is_dir(path) && !(is_note(name) && has_owner(names, n, i))) {
			cdHandle h = find_or_add(K_IMAGE, path);
			Obj *o = &objs[h - 1];
			free(o->sound);
			free(o->thumb);
			o->sound = o->thumb = NULL;
			o->movie = strcasecmp(ext, ".AVI") == 0 || strcasecmp(ext, ".MOV") == 0;
			for (j = 0; j < n; j++) {
				const char *other = names[j]->d_name;
				if (j == i || !same_base(name, other))
					continue;
				if (!o->sound && strcasecmp(extension(other), ".WAV") == 0)
					o->sound = join(folder, other);
				if (!o->thumb && strcasecmp(extension(other), ".THM") == 0)
					o->thumb = join(folder, other);
			}
			enum_push(hEnum, h);
		}
		free(path);
	}
	for (i = 0; i < n; i++)
		free(names[i]);
	if (n >= 0)
		free(names);
}

/* The EXIF Orientation tag of a JPEG file, 0 when there is none. */
static unsigned exif_orientation(const char *path)
{
	unsigned char b[65536];
	FILE *f = fopen(path, "rb");
	size_t n, pos = 2;
	unsigned result = 0;
	if (!f)
		return 0;
	n = fread(b, 1, sizeof b, f);
	fclose(f);
	if (n < 4 || b[0] != 0xFF || b[1] != 0xD8)
		return 0;
	while (pos + 4 <= n && b[pos] == 0xFF) {
		size_t len = (b[pos + 2] << 8) | b[pos + 3], t, ifd, count, i;
		int le;
		if (b[pos + 1] == 0xDA)
			break;
		if (b[pos + 1] == 0xE1 && pos + 2 + len <= n && len >= 16 && memcmp(b + pos + 4, "Exif\0\0", 6) == 0) {
			unsigned char *tiff = b + pos + 10;
			size_t tlen = len - 8;
#define U16(p) (le ? (p)[0] | (p)[1] << 8 : (p)[0] << 8 | (p)[1])
#define U32(p) (le ? (p)[0] | (p)[1] << 8 | (p)[2] << 16 | (size_t)(p)[3] << 24 : (size_t)(p)[0] << 24 | (p)[1] << 16 | (p)[2] << 8 | (p)[3])
			le = tiff[0] == 'I';
			ifd = U32(tiff + 4);
			if (ifd + 2 > tlen)
				break;
			count = U16(tiff + ifd);
			for (i = 0; i < count && ifd + 2 + 12 * (i + 1) <= tlen; i++) {
				t = ifd + 2 + 12 * i;
				if (U16(tiff + t) == 0x0112)
					result = U16(tiff + t + 8);
			}
			break;
		}
		pos += 2 + len;
	}
	return result;
}

/* An enumerator over the entries of a folder: each entry an item, or with images set, the image
 * items of each subfolder. */
static cdError enum_folder(const char *path, int images, cdHandle *phEnum)
{
	struct dirent **names;
	char *folder;
	cdHandle h;
	int n, i;
	if (!phEnum)
		return cdINVALID_POINTER;
	folder = strdup(path);
	if ((n = scandir(folder, &names, not_dot, by_name)) < 0) {
		free(folder);
		return cdHANDLE_NOT_FOUND;
	}
	h = add(K_ENUM, NULL);
	for (i = 0; i < n; i++) {
		char *entry = join(folder, names[i]->d_name);
		if (!images)
			enum_push(h, find_or_add(K_ITEM, entry));
		else if (is_dir(entry))
			add_image_items(h, entry);
		free(entry);
		free(names[i]);
	}
	free(names);
	free(folder);
	*phEnum = h;
	return cdOK;
}

static void *watch(void *arg)
{
	Watcher *w = arg;
	while (!w->stop) {
		if (!is_dir(w->path)) {
			w->callback(cdEVENT_SEVERITY_SHUTDOWN, NULL, 0, w->context);
			break;
		}
		usleep(500000);
	}
	return NULL;
}

/* The SDK */

cdError CDStartSDK(cdVersionInfo *pVersion, uint32_t Option)
{
	return pVersion ? cdOK : cdINVALID_POINTER;
}

cdError CDFinishSDK(void)
{
	uint32_t i;
	for (i = 0; i < nobjs; i++)
		if (objs[i].kind != K_FREE)
			release(i + 1);
	return cdOK;
}

cdError CDGetSDKVersion(cdVersionInfo *pVersion)
{
	if (!pVersion)
		return cdINVALID_POINTER;
	pVersion->MajorVersion = 6;
	pVersion->MinorVersion = 1;
	pVersion->ReleaseVersion = 0;
	snprintf(pVersion->chVersion, sizeof pVersion->chVersion, "CDSDK stand-in 6.1.0");
	return cdOK;
}

cdError CDEnumDeviceReset(uint32_t Kind, cdHandle *phEnum)
{
	char *card;
	cdHandle h;
	if (!phEnum)
		return cdINVALID_POINTER;
	card = card_folder();
	h = add(K_ENUM, NULL);
	if (card && is_dir(card))
		enum_push(h, find_or_add(K_ITEM, card));
	free(card);
	*phEnum = h;
	return cdOK;
}

cdError CDGetDeviceCount(cdHandle hEnum, uint32_t *pCount)
{
	Obj *e = get(hEnum, K_ENUM);
	if (!e)
		return cdINVALID_HANDLE;
	if (!pCount)
		return cdINVALID_POINTER;
	*pCount = e->count;
	return cdOK;
}

cdError CDEnumDeviceNext(cdHandle hEnum, cdSourceInfo *pSourceInfo)
{
	cdHandle h;
	cdError err;
	if (!pSourceInfo)
		return cdINVALID_POINTER;
	if ((err = enum_next(hEnum, &h)) != cdOK)
		return err;
	memset(pSourceInfo, 0, sizeof *pSourceInfo);
	snprintf(pSourceInfo->Name, sizeof pSourceInfo->Name, "%s", base_name(objs[h - 1].path));
	return cdOK;
}

cdError CDEnumDeviceRelease(cdHandle hEnum)
{
	return enum_release(hEnum);
}

cdError CDOpenSource(cdSourceInfo *pSourceInfo, cdHandle *phSource)
{
	char *card = card_folder();
	cdError err = cdHANDLE_NOT_FOUND;
	if (!pSourceInfo || !phSource)
		err = cdINVALID_POINTER;
	else if (card && is_dir(card) && strcmp(base_name(card), pSourceInfo->Name) == 0) {
		*phSource = add(K_SOURCE, card);
		err = cdOK;
	}
	free(card);
	return err;
}

cdError CDCloseSource(cdHandle hSource)
{
	if (!get(hSource, K_SOURCE))
		return cdINVALID_HANDLE;
	release(hSource);
	return cdOK;
}

cdError CDLockUI(cdHandle hSource)
{
	return get(hSource, K_SOURCE) ? cdOK : cdINVALID_HANDLE;
}

cdError CDUnlockUI(cdHandle hSource)
{
	return get(hSource, K_SOURCE) ? cdOK : cdINVALID_HANDLE;
}

cdError CDRegisterEventCallbackFunction(cdHandle hSource, cdEventCallbackFunction pFunc, uint32_t Context, cdHandle *phFunc)
{
	Obj *s = get(hSource, K_SOURCE);
	Watcher *w;
	if (!s)
		return cdINVALID_HANDLE;
	if (!pFunc || !phFunc)
		return cdINVALID_POINTER;
	stop_watcher(s);
	w = calloc(1, sizeof(Watcher));
	w->path = strdup(s->path);
	w->callback = pFunc;
	w->context = Context;
	pthread_create(&w->thread, NULL, watch, w);
	s->watcher = w;
	*phFunc = hSource;
	return cdOK;
}

cdError CDEnumVolumeReset(cdHandle hSource, cdHandle *phEnum)
{
	Obj *s = get(hSource, K_SOURCE);
	cdHandle h;
	if (!s)
		return cdINVALID_HANDLE;
	if (!phEnum)
		return cdINVALID_POINTER;
	h = add(K_ENUM, NULL);
	enum_push(h, find_or_add(K_VOLUME, objs[hSource - 1].path));
	*phEnum = h;
	return cdOK;
}

cdError CDEnumVolumeNext(cdHandle hEnum, cdHandle *phVolume)
{
	return enum_next(hEnum, phVolume);
}

cdError CDEnumVolumeRelease(cdHandle hEnum)
{
	return enum_release(hEnum);
}

cdError CDGetVolumeInfo(cdHandle hVolume, cdVolumeInfo *pInfo)
{
	Obj *v = get(hVolume, K_VOLUME);
	struct statvfs st;
	if (!v)
		return cdINVALID_HANDLE;
	if (!pInfo)
		return cdINVALID_POINTER;
	memset(pInfo, 0, sizeof *pInfo);
	pInfo->isRemoveable = 1;
	snprintf(pInfo->Name, sizeof pInfo->Name, "CF");
	if (statvfs(v->path, &st) == 0) {
		pInfo->TotalSpace = (uint64_t)st.f_blocks * st.f_frsize;
		pInfo->FreeSpace = (uint64_t)st.f_bavail * st.f_frsize;
	}
	return cdOK;
}

cdError CDEnumItemReset(cdHandle hItem, uint32_t Depth, cdHandle *phEnum)
{
	Obj *o = get(hItem, K_FREE);
	if (!o || (o->kind != K_VOLUME && o->kind != K_ITEM))
		return cdINVALID_HANDLE;
	return enum_folder(o->path, 0, phEnum);
}

cdError CDEnumItemNext(cdHandle hEnum, cdHandle *phItem)
{
	return enum_next(hEnum, phItem);
}

cdError CDEnumItemRelease(cdHandle hEnum)
{
	return enum_release(hEnum);
}

cdError CDGetItemInfo(cdHandle hItem, cdItemInfo *pInfo)
{
	Obj *o = get(hItem, K_FREE);
	struct stat st;
	if (!o || (o->kind != K_ITEM && o->kind != K_IMAGE))
		return cdINVALID_HANDLE;
	if (!pInfo)
		return cdINVALID_POINTER;
	if (stat(o->path, &st) != 0)
		return cdHANDLE_NOT_FOUND;
	memset(pInfo, 0, sizeof *pInfo);
	snprintf(pInfo->Name, sizeof pInfo->Name, "%s", base_name(o->path));
	pInfo->Size = (uint32_t)st.st_size;
	pInfo->TimeStamp = (uint32_t)st.st_mtime;
	if (o->kind == K_ITEM)
		pInfo->Type = S_ISDIR(st.st_mode) ? cdITEM_TYPE_SUB_FOLDER : cdITEM_TYPE_FILE;
	else {
		pInfo->Type = cdITEM_TYPE_IMAGE_ITEM;
		pInfo->numThumbnail = o->thumb != NULL;
		pInfo->numPicture = !o->movie;
		pInfo->numMovie = o->movie;
		pInfo->numSound = o->sound != NULL;
	}
	return cdOK;
}

cdError CDEnumImageItemReset(cdHandle hItem, uint32_t Depth, uint32_t Option, cdHandle *phEnum)
{
	Obj *o = get(hItem, K_ITEM);
	if (!o)
		return cdINVALID_HANDLE;
	return enum_folder(o->path, 1, phEnum);
}

cdError CDGetImageItemCount(cdHandle hEnum, uint32_t *pCount)
{
	return CDGetDeviceCount(hEnum, pCount);
}

cdError CDEnumImageItemNext(cdHandle hEnum, cdHandle *phItem)
{
	return enum_next(hEnum, phItem);
}

cdError CDEnumImageItemRelease(cdHandle hEnum)
{
	return enum_release(hEnum);
}

cdError CDOpenImage(cdHandle hItem)
{
	return get(hItem, K_IMAGE) ? cdOK : cdINVALID_HANDLE;
}

cdError CDCloseImage(cdHandle hItem)
{
	return get(hItem, K_IMAGE) ? cdOK : cdINVALID_HANDLE;
}

static cdError get_data(cdHandle hItem, cdHandle *phData, int movie, int sound)
{
	Obj *o = get(hItem, K_IMAGE);
	const char *path;
	if (!o)
		return cdINVALID_HANDLE;
	if (!phData)
		return cdINVALID_POINTER;
	path = sound ? o->sound : (o->movie == movie ? o->path : NULL);
	if (!path)
		return cdHANDLE_NOT_FOUND;
	*phData = find_or_add(K_DATA, path);
	return cdOK;
}

cdError CDGetPicture(cdHandle hItem, cdHandle *phData)
{
	return get_data(hItem, phData, 0, 0);
}

cdError CDGetMovie(cdHandle hItem, cdHandle *phData)
{
	return get_data(hItem, phData, 1, 0);
}

cdError CDGetSound(cdHandle hItem, cdHandle *phData)
{
	return get_data(hItem, phData, 0, 1);
}

cdError CDGetImageData(cdHandle hData, cdStgMedium *pStgMedium, cdProgressCallbackFunction pFunc, uint32_t Context, uint32_t Option)
{
	Obj *d = get(hData, K_DATA);
	FILE *in, *out;
	struct stat st;
	char *buf;
	size_t step, done = 0, n;
	int i;
	if (!d)
		return cdINVALID_HANDLE;
	if (!pStgMedium || !pStgMedium->u.lpszFileName)
		return cdINVALID_POINTER;
	if (pStgMedium->Type != cdMEMTYPE_FILE)
		return cdINVALID_PARAMETER;
	if (stat(d->path, &st) != 0 || !(in = fopen(d->path, "rb")))
		return cdHANDLE_NOT_FOUND;
	if (!(out = fopen(pStgMedium->u.lpszFileName, "wb"))) {
		fclose(in);
		return cdINVALID_PARAMETER;
	}
	step = st.st_size / 10 + 1;
	buf = malloc(step);
	for (i = 1; i <= 10; i++) {
		n = fread(buf, 1, step, in);
		if (n && fwrite(buf, 1, n, out) != n)
			break;
		done += n;
		if (pFunc && i < 10)
			pFunc(i * 10, cdPROGRESS_TRANSFERRING, Context);
	}
	free(buf);
	fclose(in);
	if (fclose(out) != 0 || i <= 10 || done != (size_t)st.st_size)
		return cdINVALID_PARAMETER;
	if (pFunc)
		pFunc(100, cdPROGRESS_TRANSFERRING, Context);
	return cdOK;
}

cdError CDDeleteImage(cdHandle hParent, cdHandle hItem)
{
	Obj *o = get(hItem, K_IMAGE);
	struct stat st;
	if (!get(hParent, K_FREE) || !o)
		return cdINVALID_HANDLE;
	if (stat(o->path, &st) != 0)
		return cdHANDLE_NOT_FOUND;
	if (!(st.st_mode & S_IWUSR))
		return cdPROTECTION_VIOLATION;
	unlink(o->path);
	if (o->sound)
		unlink(o->sound);
	if (o->thumb)
		unlink(o->thumb);
	return cdOK;
}

cdError CDEnumImageItemPropertyReset(cdHandle hItem, cdHandle *phEnum)
{
	if (!get(hItem, K_IMAGE))
		return cdINVALID_HANDLE;
	if (!phEnum)
		return cdINVALID_POINTER;
	*phEnum = add(K_ENUM, NULL);
	return cdOK;
}

cdError CDEnumImageItemPropertyRelease(cdHandle hEnum)
{
	return enum_release(hEnum);
}

cdError CDGetImageItemProperty(cdHandle hItem, uint32_t PropID, uint32_t *pSize, void *pValue)
{
	Obj *o = get(hItem, K_IMAGE);
	unsigned char le[4];
	uint32_t degrees = 0;
	if (!o)
		return cdINVALID_HANDLE;
	if (!pSize || !pValue)
		return cdINVALID_POINTER;
	if (PropID != cdIMG_PROP_ROTATION_ANGLE || *pSize > 4)
		return cdINVALID_PARAMETER;
	switch (o->movie ? 0 : exif_orientation(o->path)) {
	case 6: degrees = 90; break;
	case 3: degrees = 180; break;
	case 8: degrees = 270; break;
	}
	le[0] = degrees & 0xFF;
	le[1] = degrees >> 8 & 0xFF;
	le[2] = degrees >> 16 & 0xFF;
	le[3] = degrees >> 24;
	memcpy(pValue, le, *pSize);
	return cdOK;
}
