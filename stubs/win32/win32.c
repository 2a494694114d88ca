/*
 * Stand-in for the Windows API under Mono: the kernel32, user32 and gdi32 entry points that
 * DRAVALIN.CommonUtility.Win32Warpper declares, built as libwin32.so, which the library's
 * ThreadManager.dll.config maps those DLLs to when not on Windows. Windows uses the real DLLs.
 * A window DC is a libgdiplus Graphics on the X window, over this library's own display
 * connection; an HBITMAP is a libgdiplus bitmap; a memory DC holds the bitmap selected into it.
 */
#define _GNU_SOURCE
#include <pthread.h>
#include <stdlib.h>
#include <string.h>
#include <sys/syscall.h>
#include <unistd.h>
#include <X11/Xlib.h>

/* libgdiplus exports, declared here since it installs no headers. */
int GdipCreateFromXDrawable_linux( Drawable aDrawable, Display *aDisplay, void **aGraphics );
int GdipDeleteGraphics( void *aGraphics );
int GdipGetDC( void *aGraphics, void **aHDC );
int GdipReleaseDC( void *aGraphics, void *aHDC );
int GdipSetInterpolationMode( void *aGraphics, int aMode );
int GdipDisposeImage( void *aImage );
int GdipGetImageWidth( void *aImage, unsigned int *aWidth );
int GdipGetImageHeight( void *aImage, unsigned int *aHeight );
int GdipDrawImageRectRectI( void *aGraphics, void *aImage, int aX, int aY, int aWidth, int aHeight,
    int aSrcX, int aSrcY, int aSrcWidth, int aSrcHeight, int aUnit, void *aAttributes, void *aCallback, void *aData );

#define UNIT_PIXEL                  2
#define INTERPOLATION_NEAREST       5
#define COLORONCOLOR                3

/* A DC this library made: a window DC (m_Graphics on m_Window) or a memory DC (m_Bitmap selected). */
typedef struct DcEntry
{
    void            *m_Graphics;
    unsigned long   m_Window;
    void            *m_Bitmap;
    int             m_IsMemory;
    struct DcEntry  *m_Next;
} DcEntry;

static DcEntry          *m_DcList       = NULL;
static pthread_mutex_t  m_DcLock        = PTHREAD_MUTEX_INITIALIZER;
static pthread_once_t   m_DisplayOnce   = PTHREAD_ONCE_INIT;
static Display          *m_Display      = NULL;

static void OpenDisplay( void )
{
    XInitThreads();
    m_Display = XOpenDisplay( NULL );
}

static void AddDc( DcEntry *aEntry )
{
    pthread_mutex_lock( &m_DcLock );
    aEntry->m_Next = m_DcList;
    m_DcList = aEntry;
    pthread_mutex_unlock( &m_DcLock );
}

/* Finds the DC made here whose handle is aHandle; removes it from the list when aRemove. */
static DcEntry *FindDc( void *aHandle, int aRemove )
{
    DcEntry **_Link;
    DcEntry *_Entry = NULL;

    pthread_mutex_lock( &m_DcLock );
    for( _Link = &m_DcList; NULL != *_Link; _Link = &( *_Link )->m_Next )
    {
        void *_Handle = ( *_Link )->m_IsMemory ? (void *)*_Link : ( *_Link )->m_Graphics;
        if( _Handle == aHandle )
        {
            _Entry = *_Link;
            if( aRemove )
                *_Link = _Entry->m_Next;
            break;
        }
    }
    pthread_mutex_unlock( &m_DcLock );
    return _Entry;
}

/* kernel32 */
unsigned int GetCurrentThreadId( void )
{
    return (unsigned int)syscall( SYS_gettid );
}

void *VirtualAlloc( void *aAddress, size_t aSize, unsigned int aType, unsigned int aProtect )
{
    return calloc( 1, aSize );
}

int VirtualFree( void *aAddress, size_t aSize, unsigned int aType )
{
    free( aAddress );
    return 1;
}

void RtlMoveMemory( void *aDestination, const void *aSource, size_t aLength )
{
    memmove( aDestination, aSource, aLength );
}

/* user32 */
void *GetDC( unsigned long aWindow )
{
    DcEntry *_Entry;

    pthread_once( &m_DisplayOnce, OpenDisplay );
    if( NULL == m_Display )
        return NULL;
    _Entry = calloc( 1, sizeof( DcEntry ) );
    if( 0 != GdipCreateFromXDrawable_linux( (Drawable)aWindow, m_Display, &_Entry->m_Graphics ) )
    {
        free( _Entry );
        return NULL;
    }
    _Entry->m_Window = aWindow;
    AddDc( _Entry );
    return _Entry->m_Graphics;
}

int ReleaseDC( unsigned long aWindow, void *aHDC )
{
    DcEntry *_Entry = FindDc( aHDC, 1 );

    if( NULL == _Entry )
        return 0;
    GdipDeleteGraphics( _Entry->m_Graphics );
    free( _Entry );
    XFlush( m_Display );
    return 1;
}

unsigned long WindowFromDC( void *aHDC )
{
    DcEntry *_Entry = FindDc( aHDC, 0 );

    return ( NULL != _Entry && !_Entry->m_IsMemory ) ? _Entry->m_Window : 0;
}

/* gdi32 */
void *CreateCompatibleDC( void *aHDC )
{
    DcEntry *_Entry = calloc( 1, sizeof( DcEntry ) );

    _Entry->m_IsMemory = 1;
    AddDc( _Entry );
    return _Entry;
}

void *SelectObject( void *aHDC, void *aObject )
{
    DcEntry *_Entry = FindDc( aHDC, 0 );
    void    *_Previous;

    if( NULL == _Entry || !_Entry->m_IsMemory )
        return NULL;
    _Previous = _Entry->m_Bitmap;
    _Entry->m_Bitmap = aObject;
    return _Previous;
}

int DeleteDC( void *aHDC )
{
    DcEntry *_Entry = FindDc( aHDC, 1 );

    if( NULL == _Entry )
        return 0;
    free( _Entry );
    return 1;
}

/* A DC is no GDI object: DeleteObject refuses it, as Windows does, and DeleteDC frees it. */
int DeleteObject( void *aObject )
{
    if( NULL != FindDc( aObject, 0 ) )
        return 0;
    return 0 == GdipDisposeImage( aObject );
}

/*
 * libgdiplus refuses to draw into a Graphics whose DC is taken (Graphics.GetHdc):
 * GiveBackDc gives it back for the call, and TakeBackDc takes it again after.
 */
static int GiveBackDc( void *aHDC )
{
    return 0 == GdipReleaseDC( aHDC, aHDC );
}

static void TakeBackDc( void *aHDC, int aIsTaken )
{
    void *_HDC;

    if( aIsTaken )
        GdipGetDC( aHDC, &_HDC );
}

int StretchBlt( void *aHDC, int aX, int aY, int aWidth, int aHeight,
    void *aSrcHDC, int aSrcX, int aSrcY, int aSrcWidth, int aSrcHeight, unsigned int aRop )
{
    DcEntry *_Source = FindDc( aSrcHDC, 0 );
    int     _IsTaken;
    int     _Status;

    if( NULL == aHDC || NULL == _Source || !_Source->m_IsMemory || NULL == _Source->m_Bitmap )
        return 0;
    _IsTaken = GiveBackDc( aHDC );
    _Status = GdipDrawImageRectRectI( aHDC, _Source->m_Bitmap, aX, aY, aWidth, aHeight,
        aSrcX, aSrcY, aSrcWidth, aSrcHeight, UNIT_PIXEL, NULL, NULL, NULL );
    TakeBackDc( aHDC, _IsTaken );
    return 0 == _Status;
}

int BitBlt( void *aHDC, int aX, int aY, int aWidth, int aHeight, void *aSrcHDC, int aSrcX, int aSrcY, unsigned int aRop )
{
    DcEntry         *_Source = FindDc( aSrcHDC, 0 );
    unsigned int    _Width = 0;
    unsigned int    _Height = 0;

    /* Only the part of the rectangle that the selected bitmap covers is copied, unscaled. */
    if( NULL == _Source || !_Source->m_IsMemory || NULL == _Source->m_Bitmap )
        return 0;
    GdipGetImageWidth( _Source->m_Bitmap, &_Width );
    GdipGetImageHeight( _Source->m_Bitmap, &_Height );
    if( aWidth > (int)_Width - aSrcX )
        aWidth = (int)_Width - aSrcX;
    if( aHeight > (int)_Height - aSrcY )
        aHeight = (int)_Height - aSrcY;
    return StretchBlt( aHDC, aX, aY, aWidth, aHeight, aSrcHDC, aSrcX, aSrcY, aWidth, aHeight, aRop );
}

int SetStretchBltMode( void *aHDC, int aMode )
{
    int _IsTaken = GiveBackDc( aHDC );

    GdipSetInterpolationMode( aHDC, ( COLORONCOLOR == aMode ) ? INTERPOLATION_NEAREST : 0 );
    TakeBackDc( aHDC, _IsTaken );
    return 1;
}
