/*
 * Declares P/Invoke entry points in kernel32, user32 and gdi32 for the current thread ID, virtual
 * memory, raw memory copies, device contexts and bit-block transfers, and the enums their
 * parameters take. The methods return what the native call returns and check nothing themselves.
 * Only VirtualAlloc and VirtualFree record the last Win32 error for Marshal.GetLastWin32Error. A
 * DC taken with GetDC must be given back with ReleaseDC on the same window, as the paint tests do.
 */
using System;
using System.Runtime.InteropServices;

namespace DRAVALIN.CommonUtility
{
    /// <summary>
    /// Windows API (kernel32, user32, gdi32) declarations.
    /// </summary>
    public static class Win32Warpper
    {
        // kernel32.
        [DllImport( "kernel32.dll" )]
        public static extern uint GetCurrentThreadId();

        /// <summary>
        /// Returns IntPtr.Zero on failure; Commit | Reserve together reserves and commits the range
        /// in one call.
        /// </summary>
        [DllImport( "kernel32.dll", SetLastError = true )]
        public static extern IntPtr VirtualAlloc( IntPtr aAddress, UIntPtr aSize, AllocationType aAllocationType, MemoryProtection aProtect );

        /// <summary>
        /// With FreeType.Release the size must be zero and the address must be the base that
        /// VirtualAlloc returned.
        /// </summary>
        [DllImport( "kernel32.dll", SetLastError = true )]
        public static extern bool VirtualFree( IntPtr aAddress, UIntPtr aSize, FreeType aFreeType );

        /// <summary>
        /// Bound to RtlMoveMemory, so overlapping source and destination ranges are still copied
        /// correctly.
        /// </summary>
        [DllImport( "kernel32.dll", EntryPoint = "RtlMoveMemory" )]
        public static extern void CopyMemory( IntPtr aDestination, IntPtr aSource, ulong aLength );

        // user32.
        [DllImport( "user32.dll" )]
        public static extern IntPtr GetDC( IntPtr aHWnd );

        [DllImport( "user32.dll" )]
        public static extern int ReleaseDC( IntPtr aHWnd, IntPtr aHDC );

        [DllImport( "user32.dll" )]
        public static extern IntPtr WindowFromDC( IntPtr aHDC );

        // gdi32.
        [DllImport( "gdi32.dll" )]
        public static extern IntPtr CreateCompatibleDC( IntPtr aHDC );

        [DllImport( "gdi32.dll" )]
        public static extern bool DeleteDC( IntPtr aHDC );

        /// <summary>
        /// Returns the previously selected object, which must be selected back before the DC is
        /// deleted.
        /// </summary>
        [DllImport( "gdi32.dll" )]
        public static extern IntPtr SelectObject( IntPtr aHDC, IntPtr aObject );

        [DllImport( "gdi32.dll" )]
        public static extern bool DeleteObject( IntPtr aObject );

        [DllImport( "gdi32.dll" )]
        public static extern bool BitBlt( IntPtr aHDC, int aX, int aY, int aWidth, int aHeight,
            IntPtr aSrcHDC, int aSrcX, int aSrcY, uint aRop );

        [DllImport( "gdi32.dll" )]
        public static extern bool StretchBlt( IntPtr aHDC, int aX, int aY, int aWidth, int aHeight,
            IntPtr aSrcHDC, int aSrcX, int aSrcY, int aSrcWidth, int aSrcHeight, uint aRop );

        [DllImport( "gdi32.dll" )]
        public static extern int SetStretchBltMode( IntPtr aHDC, StretchBltMode aMode );
    }

    [Flags]
    public enum AllocationType : uint
    {
        Commit = 0x1000,
        Reserve = 0x2000,
        TopDown = 0x100000
    }

    [Flags]
    public enum FreeType : uint
    {
        Release = 0x8000
    }

    [Flags]
    public enum MemoryProtection : uint
    {
        ReadWrite = 0x04
    }

    public enum TernaryRasterOperations : uint
    {
        SRCCOPY = 0x00CC0020
    }

    public enum StretchBltMode : int
    {
        COLORONCOLOR = 3
    }

    /// <summary>
    /// How a frame is painted into a window.
    /// </summary>
    public enum RENDERTYPE
    {
        NONE,
        STRETCH
    }
}
