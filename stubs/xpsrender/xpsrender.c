/*
 * Stand-in for xpsrender.dll, the native XPS renderer that Visualizer.RenderLibrary binds (cdecl).
 * It renders nothing: a document holds the number of its fixed pages, counted from the ZIP central
 * directory entries whose names end in ".fpage"; every page has the size of an A4 page at 96 dpi
 * and is drawn blank white, into a Pbgra32 buffer or as a 24-bit BMP file. With it the viewers show
 * documents without their pictures. Built for Windows with MinGW-w64 (x86_64-w64-mingw32-gcc).
 */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#ifdef _WIN32
#include <windows.h>
#define EXPORT __declspec(dllexport)
#define SEEK(file, offset, origin) _fseeki64(file, (long long)(offset), origin)
#define TELL(file) _ftelli64(file)
#else
#define EXPORT
#define SEEK(file, offset, origin) fseeko(file, (off_t)(offset), origin)
#define TELL(file) ((long long)ftello(file))
#endif

#define PAGE_WIDTH 794
#define PAGE_HEIGHT 1123
#define END_RECORD_SIZE 22
#define MAX_COMMENT 65535

typedef struct { int pages; } Document;
typedef struct { int width; int height; } Page;

static void SetError(char *buffer, int size, const char *message)
{
    if (buffer != NULL && size > 0)
        snprintf(buffer, (size_t)size, "%s", message);
}

/* The file name comes as UTF-8 bytes. */
static FILE *OpenUtf8File(const char *name, int write)
{
#ifdef _WIN32
    wchar_t wide[MAX_PATH * 4];
    if (MultiByteToWideChar(CP_UTF8, 0, name, -1, wide, MAX_PATH * 4) == 0)
        return NULL;
    return _wfopen(wide, write ? L"wb" : L"rb");
#else
    return fopen(name, write ? "wb" : "rb");
#endif
}

static uint64_t Read(const unsigned char *p, int bytes)
{
    uint64_t value = 0;
    while (bytes-- > 0)
        value = (value << 8) | p[bytes];
    return value;
}

static int ReadAt(FILE *file, uint64_t offset, unsigned char *buffer, size_t size)
{
    return SEEK(file, offset, SEEK_SET) == 0 && fread(buffer, 1, size, file) == size;
}

static int IsFixedPage(const unsigned char *name, size_t length)
{
    static const char suffix[] = ".fpage";
    if (length < 6)
        return 0;
    for (int i = 0; i < 6; i++)
        if (tolower(name[length - 6 + i]) != suffix[i])
            return 0;
    return 1;
}

/* The number of central directory entries whose names end in ".fpage"; -1 when it is no ZIP. */
static int CountPages(FILE *file)
{
    unsigned char tail[END_RECORD_SIZE + MAX_COMMENT], record[56], *directory, *entry;
    long long length;
    size_t size;
    uint64_t entries, directorySize, directoryOffset, i;
    int found = -1, pages = 0;

    if (SEEK(file, 0, SEEK_END) != 0 || (length = TELL(file)) < END_RECORD_SIZE)
        return -1;
    size = (size_t)(length < (long long)sizeof(tail) ? length : (long long)sizeof(tail));
    if (!ReadAt(file, (uint64_t)(length - (long long)size), tail, size))
        return -1;
    for (long position = (long)(size - END_RECORD_SIZE); position >= 0 && found < 0; position--)
        if (Read(tail + position, 4) == 0x06054b50)
            found = (int)position;
    if (found < 0)
        return -1;
    entries = Read(tail + found + 10, 2);
    directorySize = Read(tail + found + 12, 4);
    directoryOffset = Read(tail + found + 16, 4);
    if ((entries == 0xFFFF || directorySize == 0xFFFFFFFFu || directoryOffset == 0xFFFFFFFFu) && found >= 20 && Read(tail + found - 20, 4) == 0x07064b50)
    {
        /* ZIP64: the locator before the end record points to the ZIP64 end record. */
        if (!ReadAt(file, Read(tail + found - 12, 8), record, sizeof(record)) || Read(record, 4) != 0x06064b50)
            return -1;
        entries = Read(record + 32, 8);
        directorySize = Read(record + 40, 8);
        directoryOffset = Read(record + 48, 8);
    }
    if (directorySize > (uint64_t)length || (directory = malloc((size_t)directorySize + 1)) == NULL)
        return -1;
    if (!ReadAt(file, directoryOffset, directory, (size_t)directorySize))
    {
        free(directory);
        return -1;
    }
    entry = directory;
    for (i = 0; i < entries && entry + 46 <= directory + directorySize && Read(entry, 4) == 0x02014b50; i++)
    {
        size_t nameLength = (size_t)Read(entry + 28, 2);
        const unsigned char *name = entry + 46;
        if (name + nameLength > directory + directorySize)
            break;
        pages += IsFixedPage(name, nameLength);
        entry += 46 + nameLength + Read(entry + 30, 2) + Read(entry + 32, 2);
    }
    free(directory);
    return pages;
}

EXPORT void *open_xps2(const char *file_name, int *pages, char *err_buffer, int err_buffer_size)
{
    FILE *file = OpenUtf8File(file_name, 0);
    Document *document;
    int count;
    if (file == NULL)
    {
        SetError(err_buffer, err_buffer_size, "cannot open the file");
        return NULL;
    }
    count = CountPages(file);
    fclose(file);
    if (count < 0)
    {
        SetError(err_buffer, err_buffer_size, "the file is no ZIP package");
        return NULL;
    }
    if (count == 0)
    {
        SetError(err_buffer, err_buffer_size, "the package has no fixed page");
        return NULL;
    }
    if ((document = malloc(sizeof(Document))) == NULL)
    {
        SetError(err_buffer, err_buffer_size, "out of memory");
        return NULL;
    }
    document->pages = count;
    *pages = count;
    return document;
}

EXPORT void *open_xps(const char *file_name, int *pages)
{
    return open_xps2(file_name, pages, NULL, 0);
}

EXPORT void *open_page2(void *ctx, int pagenum, int *width, int *height, char *err_buffer, int err_buffer_size)
{
    Page *page;
    if (ctx == NULL || pagenum < 0 || pagenum >= ((Document *)ctx)->pages)
    {
        SetError(err_buffer, err_buffer_size, "no such page");
        return NULL;
    }
    if ((page = malloc(sizeof(Page))) == NULL)
    {
        SetError(err_buffer, err_buffer_size, "out of memory");
        return NULL;
    }
    page->width = *width = PAGE_WIDTH;
    page->height = *height = PAGE_HEIGHT;
    return page;
}

EXPORT void *open_page(void *ctx, int pagenum, int *width, int *height)
{
    return open_page2(ctx, pagenum, width, height, NULL, 0);
}

EXPORT void render_to_buffer2(void *page, int page_width, int page_height, int x, int y, int width, int height,
    unsigned char *buffer, char *err_buffer, int err_buffer_size)
{
    (void)page_width; (void)page_height; (void)x; (void)y;
    if (page == NULL || buffer == NULL || width <= 0 || height <= 0)
    {
        SetError(err_buffer, err_buffer_size, "nothing to render");
        return;
    }
    memset(buffer, 0xFF, (size_t)width * (size_t)height * 4);
}

EXPORT void render_to_buffer(void *page, int page_width, int page_height, int x, int y, int width, int height,
    unsigned char *buffer)
{
    render_to_buffer2(page, page_width, page_height, x, y, width, height, buffer, NULL, 0);
}

static void Write(unsigned char *p, uint32_t value, int bytes)
{
    for (int i = 0; i < bytes; i++)
        p[i] = (unsigned char)(value >> (8 * i));
}

EXPORT void render_to_file2(void *page, int page_width, int page_height, int x, int y, int width, int height,
    const char *file_name, char *err_buffer, int err_buffer_size)
{
    unsigned char header[54] = { 'B', 'M' }, *row;
    uint32_t rowSize = ((uint32_t)width * 3 + 3) & ~3u;
    FILE *file;
    (void)page_width; (void)page_height; (void)x; (void)y;
    if (page == NULL || width <= 0 || height <= 0)
    {
        SetError(err_buffer, err_buffer_size, "nothing to render");
        return;
    }
    if ((file = OpenUtf8File(file_name, 1)) == NULL)
    {
        SetError(err_buffer, err_buffer_size, "cannot write the file");
        return;
    }
    Write(header + 2, 54 + rowSize * (uint32_t)height, 4);
    Write(header + 10, 54, 4);
    Write(header + 14, 40, 4);
    Write(header + 18, (uint32_t)width, 4);
    Write(header + 22, (uint32_t)height, 4);
    Write(header + 26, 1, 2);
    Write(header + 28, 24, 2);
    Write(header + 38, 3780, 4); /* 96 dpi in pixels a metre */
    Write(header + 42, 3780, 4);
    fwrite(header, 1, sizeof(header), file);
    if ((row = malloc(rowSize)) != NULL)
    {
        memset(row, 0xFF, rowSize);
        for (int i = 0; i < height; i++)
            fwrite(row, 1, rowSize, file);
        free(row);
    }
    if (fclose(file) != 0 || row == NULL)
        SetError(err_buffer, err_buffer_size, "cannot write the file");
}

EXPORT void render_to_file(void *page, int page_width, int page_height, int x, int y, int width, int height,
    const char *file_name)
{
    render_to_file2(page, page_width, page_height, x, y, width, height, file_name, NULL, 0);
}

EXPORT void close_page(void *page)
{
    free(page);
}

EXPORT void close_xps(void *ctx)
{
    free(ctx);
}
