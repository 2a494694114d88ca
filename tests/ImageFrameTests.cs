/*
 * Tests UTImageFrame through its pixel buffer. Initialize sets a black-and-white or grey palette
 * for indexed formats and refuses 16 bpp. FillBuffer copies rows as given or walks back from a
 * bottom-up source. CopyDataTo copies only into a frame of the same format, and
 * FillBufferFromHBITMAP copies a GDI bitmap that fits. Pixels are read back through ImagePtr with
 * Marshal.Copy or Marshal.ReadInt32.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using DRAVALIN.ThreadManage;
using Xunit;

public class ImageFrameTests
{
    static byte[] Bytes( UTImageFrame aFrame, int aSize )
    {
        var _Bytes = new byte[ aSize ];
        Marshal.Copy( aFrame.ImagePtr, _Bytes, 0, aSize );
        return _Bytes;
    }

    static byte[] Rows( int aRowCount, int aRowBytes )
    {
        var _Data = new byte[ aRowCount * aRowBytes ];
        // Bytes start at 1, so a copied row can never match the zero-filled memory of an untouched
        // frame; 3 rows of 8 give the values 1 to 24.
        for( int i = 0; i < _Data.Length; ++i ) _Data[ i ] = (byte)( 1 + i );
        return _Data;
    }

    [Fact]
    public void InitializeSetsIndexedPalettesAndRefuses16Bpp()
    {
        var _Mono = new UTImageFrame();
        var _Gray = new UTImageFrame();
        var _Refused = new UTImageFrame();
        Assert.True( _Mono.Initialize( 8, 2, 1, 1 ) );
        Assert.True( _Gray.Initialize( 4, 2, 8, 4 ) );
        // At 16 bpp Initialize returns false and no bitmap is created, as the null check below
        // shows.
        Assert.False( _Refused.Initialize( 4, 2, 16, 8 ) );

        Color[] _Entries = _Mono.GetBitmap.Palette.Entries;
        Assert.Equal( Color.Black.ToArgb(), _Entries[ 0 ].ToArgb() );
        Assert.Equal( Color.White.ToArgb(), _Entries[ 1 ].ToArgb() );
        _Entries = _Gray.GetBitmap.Palette.Entries;
        for( int i = 0; i < 256; ++i )
            Assert.Equal( Color.FromArgb( i, i, i ).ToArgb(), _Entries[ i ].ToArgb() );
        Assert.Null( _Refused.GetBitmap );
        _Mono.Dispose();
        _Gray.Dispose();
    }

    [Fact]
    public void FillBufferCopiesRowsTopDownOrFromABottomUpSource()
    {
        const int ROWS = 3, PITCH = 8;
        byte[] _Source = Rows( ROWS, PITCH );
        var _Frame = new UTImageFrame();
        // 2 pixels at 4 bytes each fill the 8-byte pitch exactly, so the 24-byte source maps onto
        // the frame with no row padding.
        Assert.True( _Frame.Initialize( 2, ROWS, 32, PITCH ) );
        var _Handle = GCHandle.Alloc( _Source, GCHandleType.Pinned );
        try
        {
            Assert.True( _Frame.FillBuffer( _Handle.AddrOfPinnedObject(), (ulong)_Source.Length ) );
            Assert.Equal( _Source, Bytes( _Frame, _Source.Length ) );

            // Bottom-up: the pointer is at the last row, and rows are walked back.
            _Frame.BitmapFlipType = RotateFlipType.Rotate180FlipX;
            // The last row starts at base + (3 - 1) * 8 = base + 16.
            IntPtr _LastRow = _Handle.AddrOfPinnedObject() + ( ROWS - 1 ) * PITCH;
            Assert.True( _Frame.FillBuffer( _LastRow, (ulong)_Source.Length ) );
            byte[] _Flipped = Bytes( _Frame, _Source.Length );
            // Frame row i must hold source row 2 - i: row 0 gets bytes 16 to 23, and row 2 gets
            // bytes 0 to 7.
            for( int i = 0; i < ROWS; ++i )
                Assert.Equal( new ArraySegment<byte>( _Source, ( ROWS - 1 - i ) * PITCH, PITCH ),
                    new ArraySegment<byte>( _Flipped, i * PITCH, PITCH ) );
        }
        finally
        {
            _Handle.Free();
            _Frame.Dispose();
        }
    }

    [Fact]
    public void CopyDataToCopiesOnlyIntoTheSameFormat()
    {
        byte[] _Source = Rows( 2, 16 );
        var _Frame = new UTImageFrame();
        var _Same = new UTImageFrame();
        var _Other = new UTImageFrame();
        _Frame.Initialize( 4, 2, 32, 16 );
        _Same.Initialize( 4, 2, 32, 16 );
        // Both frames hold 32 bytes (4 x 2 at pitch 16, and 2 x 4 at pitch 8), so an equal byte
        // count alone does not make CopyDataTo copy.
        _Other.Initialize( 2, 4, 32, 8 );
        Marshal.Copy( _Source, 0, _Frame.ImagePtr, _Source.Length );

        _Frame.CopyDataTo( ref _Same );
        _Frame.CopyDataTo( ref _Other );
        Assert.Equal( _Source, Bytes( _Same, _Source.Length ) );
        Assert.Equal( new byte[ _Source.Length ], Bytes( _Other, _Source.Length ) );
        _Frame.Dispose();
        _Same.Dispose();
        _Other.Dispose();
    }

    [Fact]
    public void FillBufferFromHBITMAPCopiesTheBitmapsPixels()
    {
        var _Frame = new UTImageFrame();
        _Frame.Initialize( 3, 2, 32, 12 );
        using( var _Bitmap = new Bitmap( 3, 2, PixelFormat.Format32bppArgb ) )
        {
            for( int i = 0; i < 6; ++i )
                _Bitmap.SetPixel( i % 3, i / 3, Color.FromArgb( 255, 10 * i, 20, 200 - i ) );
            IntPtr _HBitmap = _Bitmap.GetHbitmap();
            // 24 is the byte size: 3 x 2 pixels at 4 bytes each.
            Assert.True( _Frame.FillBufferFromHBITMAP( _HBitmap, 24 ) );

            for( int i = 0; i < 6; ++i )
                Assert.Equal( _Bitmap.GetPixel( i % 3, i / 3 ).ToArgb(), Marshal.ReadInt32( _Frame.ImagePtr, 4 * i ) );
        }
        // A bitmap wider than the frame is not copied, and that is reported.
        using( var _Wider = new Bitmap( 4, 2, PixelFormat.Format32bppArgb ) )
            Assert.False( _Frame.FillBufferFromHBITMAP( _Wider.GetHbitmap(), 32 ) );
        _Frame.Dispose();
    }
}
