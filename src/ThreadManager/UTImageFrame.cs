/*
 * Holds one image in a block of memory from VirtualAlloc and wraps that same memory in a
 * System.Drawing Bitmap, so bytes written into the buffer show up in the Bitmap without another
 * copy. Initialize must run first: it stores size, bits per pixel and row pitch, allocates the
 * buffer and builds the Bitmap, and while no Bitmap exists the fill methods return false and
 * CopyDataTo does nothing. FillBuffer and FillBufferFromHBITMAP copy pixels in, turning bottom-up
 * rows into top-down order, and CopyDataTo pushes this frame's pixels into a frame of the same
 * format, using BitmapFlipType to tell it the row order. Paint draws the Bitmap onto a device
 * context, and Dispose, also run by the finalizer, releases the buffer and the Bitmap.
 */
using System;

using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

using DRAVALIN.CommonUtility;
using DRAVALIN.Diagnostics;

namespace DRAVALIN.ThreadManage
{
    /// <summary>
    /// Image Object에서 Callback에서 사용자 임의의 객체를 할당하여 사용할 수 있도록
    /// 한다.
    /// 크게 OpenCV나 Grabber bmp의 이미지를 처리할 수 있으며 OpenCV나 Grabber로부터
    /// 다량의 이미지를 삽입하여 사용 시 기존에 할당된 시스템 메모리를 초과할 경우
    /// Context Swapping에 의해 속도가 상당히 느려져 생성시 할당받은 메모리 범위 내에서만
    /// 이미지를 삽입하도록 되어있지만 ref, out 을 처리할 경우 매번 생성되는 소스를 대입하지
    /// 않고 수행에 따른 값만 전달하므로 어느정도 성능을 확보할 수 있다.
    /// </summary>
    public class UTImageFrame
    {
        // >>> 변수 <<<
        // User Value.
        private object          m_Tag           = null;
        // Image가 처리되었음을 알리는 플래그.
        private bool            m_IsProcess     = false;
        // 세로, 가로
        private int             m_Width         = 0;
        private int             m_Height        = 0;
        // Pixcel당 비트값.
        private int             m_BitsPerPixel  = 0;
        // row Pitch는 세로의 길이당 정확히 몇번째 바이트가 정렬되어 있는가를 뜻함
        // row pitch를 사용하여 이미지를 정렬할 때, 1로 가로 픽셀 값과 동일하게 잡으면
        // 메모리 정렬이 제대로 수행하지 않는다. 이를 수행하기 위해서는 row pitch를 4의 배수로
        // 만들어주어야 메모리 정렬이 제대로 수행된다.
        private int             m_RowPitch      = 0;
        // Image 가 저장된 버퍼에 대한 포인터
        IntPtr                  m_ImageData     = IntPtr.Zero;
        // Bitmap
        Bitmap                  m_Bitmap        = null;
        // Bitmap Flip
        RotateFlipType          m_FlipType      = RotateFlipType.RotateNoneFlipNone;

        // >>> 함수 <<<
        // Public method.
        // 생성자.
        public UTImageFrame()
        {
            // The constructor leaves the frame empty, with no buffer and no Bitmap; Initialize has
            // to be called before any fill, copy or paint does work.
            m_Tag           = null;
            m_IsProcess     = false;
            m_Width         = 0;
            m_Height        = 0;
            m_BitsPerPixel  = 0;
            m_RowPitch      = 0;
            m_ImageData     = IntPtr.Zero;
            m_Bitmap        = null;
            m_FlipType      = RotateFlipType.RotateNoneFlipNone;
        }

        // 소멸자.
        ~UTImageFrame()
        {
            // The finalizer calls the same Dispose as callers do; since Dispose zeroes the pointer
            // and nulls the Bitmap, a second call finds nothing left to free.
            Dispose();
        }

        // 소멸자.
        public void Dispose()
        {
            if( null != m_Tag )
                m_Tag   = null;
            m_IsProcess   = false;
            if( IntPtr.Zero != m_ImageData )
            {
                // A zero size with Release frees the whole region that VirtualAlloc reserved in
                // Initialize.
                Win32Warpper.VirtualFree( m_ImageData, UIntPtr.Zero, FreeType.Release );
                m_ImageData   = IntPtr.Zero;
            }
            if( null != m_Bitmap )
                m_Bitmap.Dispose();
            m_Bitmap      = null;
        }

        // 주어진 속성으로 이미지 포맷을 설정한다.
        public bool Initialize( int aWidth, int aHeight, int aBitsPerPixel, int aRowPitch )
        {
            // Initialize returns true only for a supported bit depth and positive width, height,
            // bits per pixel and row pitch.
            bool            bResult     = false;

            // 속성 설정.
            m_Width         = aWidth;
            m_Height        = aHeight;
            m_BitsPerPixel  = aBitsPerPixel;
            // m_RowPitch keeps the caller's value as given, not the 4-byte aligned stride computed
            // below.
            m_RowPitch      = aRowPitch;
            PixelFormat     pixelFormat = PixelFormat.Undefined;
            // Only 1, 8, 24 and 32 bits per pixel map to a pixel format; any other value returns
            // false before anything is allocated, though the sizes above are already stored.
            switch( aBitsPerPixel )
            {
                case 1:
                    pixelFormat = PixelFormat.Format1bppIndexed;
                    break;
                case 8:
                    pixelFormat = PixelFormat.Format8bppIndexed;
                    break;
                case 24:
                    pixelFormat = PixelFormat.Format24bppRgb;
                    break;
                case 32:
                    pixelFormat = PixelFormat.Format32bppArgb;
                    break;
                default:
                    return bResult;
            }

            // 유효성 체크.
            if( (0 < aWidth) && (0 < aHeight) && (0 < aBitsPerPixel) && (0 < aRowPitch) )
            {
                // 가로 바이트.
                int             rowBytes    = Math.Abs( aRowPitch );
                // 배로 바이트.
                int             strideBytes = rowBytes;
                // 4바이트 단위로 가로길이 정렬.
                if( 0 < rowBytes % 4 )
                    strideBytes = rowBytes + (4 - (rowBytes % 4));
                // 이미지 버퍼 할당 사이즈.
                ulong           bufferSize  = (ulong)strideBytes * (ulong)aHeight;

                // 이미지 버퍼를 생성한다.
                if( IntPtr.Zero != m_ImageData )
                {
                    // Calling Initialize again releases the previous buffer and Bitmap, so the new
                    // ones match the new size.
                    Win32Warpper.VirtualFree( m_ImageData, UIntPtr.Zero, FreeType.Release );
                    m_ImageData   = IntPtr.Zero;
                    m_Bitmap.Dispose();
                    m_Bitmap      = null;
                }

                if( IntPtr.Zero == m_ImageData )
                {
                    // The buffer size uses the row pitch rounded up to a multiple of 4, which the
                    // Bitmap constructor below needs as its stride: row pitch 1001 and height 100
                    // give 1001 % 4 = 1, a stride of 1004 and 100400 bytes. Commit and Reserve
                    // together make the memory usable in one call.
                    m_ImageData   = Win32Warpper.VirtualAlloc( IntPtr.Zero, (UIntPtr)bufferSize, 
                                                            AllocationType.Commit | AllocationType.Reserve | AllocationType.TopDown, 
                                                            MemoryProtection.ReadWrite );
                }

                // 비트맵을 생성한다.
                if( null == m_Bitmap )
                    m_Bitmap    = new Bitmap( aWidth, aHeight, strideBytes, pixelFormat, m_ImageData );

                // 컬러 팔레트를 내가 만들어 쓸 방식에 맞도록 새로 생성한다.
                if( null != m_Bitmap )
                {
                    // Format1bppIndexed 의 경우 Black, White 로 설정한다.
                    if( pixelFormat == PixelFormat.Format1bppIndexed )
                    {
                        // The Bitmap is built straight over m_ImageData with that stride, so it
                        // reads the buffer in place. For 1 bpp, entry 0 becomes black and entry 1
                        // white; Palette hands back a copy, so it has to be assigned back to take
                        // effect.
                        ColorPalette        palette = m_Bitmap.Palette;
                        palette.Entries[0]  = Color.FromArgb( 0x00, 0x00, 0x00 );
                        palette.Entries[1]  = Color.FromArgb( 0xFF, 0xFF, 0xFF );
                        m_Bitmap.Palette    = palette;
                    }
                    // Format8bppIndexed 의 경우 Gray 설정으로 한다.
                    else if( pixelFormat == PixelFormat.Format8bppIndexed )
                    {
                        ColorPalette        palette     = m_Bitmap.Palette;
                        // For 8 bpp, entry i becomes the gray (i, i, i), so a pixel byte of 0
                        // shows black, 128 mid gray and 255 white.
                        for( int i = 0; i < 256; ++i )
                        {
                            palette.Entries[i]  = Color.FromArgb( i, i, i );
                        }
                        m_Bitmap.Palette= palette;
                    }
                }

                bResult = true;
            }

            return bResult;
        }

        // 이미지 버퍼에 데이터르 삽입한다.
        public bool FillBufferFromHBITMAP( IntPtr aRawData, ulong aDataSize )
        {
            bool            bResult         = false;

            if( (null != m_Bitmap) && (IntPtr.Zero != aRawData) && (0 < aDataSize) )
            {
                // Image.FromHbitmap builds a GDI+ copy of the HBITMAP, which is locked read-only
                // in its own pixel format, so no conversion to this frame's format takes place.
                Bitmap          srcBitmap   = Image.FromHbitmap( aRawData );
                Rectangle       bmpRect     = new Rectangle( 0, 0, srcBitmap.Width, srcBitmap.Height );
                BitmapData      bmpData     = srcBitmap.LockBits( bmpRect, ImageLockMode.ReadOnly, srcBitmap.PixelFormat );

                if( null != bmpData )
                {
                    int             valResult   = 0;
                    try
                    {
                        ulong           rowBytes    = (ulong)Math.Abs( bmpData.Stride );

                        IntPtr          srcBuffer   = IntPtr.Zero;
                        IntPtr          dstBuffer   = IntPtr.Zero;

                        // The copy runs only when a source row fits within m_RowPitch and the
                        // source is no taller than this frame; otherwise the method returns false.
                        if( (m_RowPitch >= Math.Abs( bmpData.Stride ) ) && (m_Height >= bmpData.Height) )
                        {
                            if( 0 > bmpData.Stride )
                            {
                                // Raw Data 가 Bottom-Up 일 경우 Top-Down 으로 변경한다.
                                for( int i = 0; i < bmpData.Height; ++i )
                                {
                                    // With a negative stride, Scan0 is the top row and each later
                                    // row lies lower in memory, so the loop steps back in the
                                    // source and forward in the buffer. With stride -1004, row 2
                                    // is read at Scan0 - 2008 and written at m_ImageData + 2008;
                                    // rows land spaced by the source row size, not by m_RowPitch.
                                    srcBuffer   = (IntPtr)((long)bmpData.Scan0 - (Int64)((UInt64)i * rowBytes));
                                    dstBuffer   = (IntPtr)((long)m_ImageData + (Int64)((UInt64)i * rowBytes));
                                    Win32Warpper.CopyMemory( dstBuffer, srcBuffer, rowBytes );
                                }
                            }
                            else
                            {
                                srcBuffer = bmpData.Scan0;
                                // With a positive stride, the rows are already top-down and one
                                // copy of aDataSize bytes from Scan0 is made; the caller's size
                                // alone decides how many bytes move.
                                Win32Warpper.CopyMemory( m_ImageData, srcBuffer, aDataSize );
                            }
                            valResult   = 1;
                        }
                    }
                    catch( System.Exception ex )
                    {
                        UtLogHandler.Instance().HandleLog( LOG_TYPE.Warning, ex, "Error" );
                    }
                    
                    // UnlockBits sits outside the try, so the lock is released even when the copy
                    // throws and is only logged.
                    srcBitmap.UnlockBits( bmpData );

                    if( 0 < valResult )
                        bResult = true;
                }

                bmpData   = null;
                // Only the GDI+ copy is disposed here; the HBITMAP passed in as aRawData is never
                // deleted by this method.
                srcBitmap.Dispose();
            }

            return bResult;
        }

        // 이미지 버퍼에 데이터를 삽입한다.
        public bool FillBuffer( IntPtr aRawData, ulong aDataSize )
        {
            bool            bResult         = false;

            if( (null != m_Bitmap) && (IntPtr.Zero != aRawData) && (0 < aDataSize) )
            {
                try
                {
                    // Rotate180FlipX is what CopyDataTo sets when its source has a negative
                    // stride; aRawData is then taken as the top row with later rows at lower
                    // addresses, and m_Height rows of m_RowPitch bytes each are copied into
                    // top-down order.
                    if( m_FlipType == RotateFlipType.Rotate180FlipX )
                    {
                        IntPtr          srcBuffer   = IntPtr.Zero;
                        IntPtr          dstBuffer   = IntPtr.Zero;
                        // Raw Data 가 Bottom-Up 일 경우 Top-Down 으로 변경한다.
                        for( int i = 0; i < m_Height; ++i )
                        {
                            srcBuffer   = (IntPtr)((long)aRawData - m_RowPitch * i);
                            dstBuffer   = (IntPtr)((long)m_ImageData + m_RowPitch * i);
                            Win32Warpper.CopyMemory( dstBuffer, srcBuffer, (ulong)m_RowPitch );
                        }
                    }
                    else
                    {
                        // In every other flip setting the data is copied as it lies, in one block
                        // of aDataSize bytes.
                        Win32Warpper.CopyMemory( m_ImageData, aRawData, aDataSize );
                    }

                    bResult = true;
                }
                catch( System.Exception ex )
                {
                    UtLogHandler.Instance().HandleLog( LOG_TYPE.Warning, ex, "Error" );
                }
            }

            return bResult;
        }

        // 타겟 프레임에 이미지 데이터를 복사한다.
        public void CopyDataTo( ref UTImageFrame aFrame )
        {
            if( (null != m_Bitmap) && (null != aFrame) )
            {
                // The target must match width, height, bits per pixel and row pitch exactly; if
                // any differ, nothing is copied and nothing tells the caller.
                if( (Width == aFrame.Width) && 
                    (Height == aFrame.Height) &&
                    (BitsPerPixel == aFrame.BitsPerPixel) &&
                    (RowPitch == aFrame.RowPitch) )
                {
                    Rectangle       bmpRect     = new Rectangle( 0, 0, m_Bitmap.Width, m_Bitmap.Height );
                    BitmapData      bmpData     = m_Bitmap.LockBits( bmpRect, ImageLockMode.ReadOnly, m_Bitmap.PixelFormat );
                    if( null != bmpData )
                    {
                        int             rowBytes    = Math.Abs( bmpData.Stride );
                        // The size covers every row at the absolute stride: stride 1004 and height
                        // 100 give 100400 bytes.
                        ulong           imgSize     = (ulong)rowBytes * (ulong)bmpData.Height;

                        if( 0 > bmpData.Stride )
                        {
                            // The flip type is set on the target before FillBuffer runs, because
                            // FillBuffer reads it to choose between the row-by-row and the
                            // single-block copy.
                            aFrame.BitmapFlipType   = RotateFlipType.Rotate180FlipX;
                        }
                        else
                        {
                            aFrame.BitmapFlipType   = RotateFlipType.RotateNoneFlipNone;
                        }

                        // FillBuffer's true or false result is not passed back to the caller.
                        aFrame.FillBuffer( bmpData.Scan0, imgSize );
                    }
                    m_Bitmap.UnlockBits( bmpData );
                    bmpData   = null;
                }
            }
        }

        // Paint a image to context.
        public void Paint( IntPtr hDC, RENDERTYPE aType )
        {
            // A zero hDC draws nothing.
            if( IntPtr.Zero != hDC )
            {
                // GDI Objects.
                Graphics            gdiContext      = Graphics.FromHdc( hDC );
                if( (null != gdiContext) && (null != m_Bitmap) )
                {
                    try
                    {
                        IntPtr              wndHandle       = Win32Warpper.WindowFromDC( hDC );
                        // The window behind the DC is looked up as a WinForms control, and that
                        // control's Width and Height become the destination size for both render
                        // types.
                        Control             wndControl      = Control.FromHandle( wndHandle );
                        IntPtr              dcContext       = gdiContext.GetHdc();

                        IntPtr              hMemDC          = Win32Warpper.CreateCompatibleDC( dcContext );
                        // GetHbitmap makes a new GDI bitmap from the Bitmap on every paint; it is
                        // deleted after drawing.
                        IntPtr              hMemBitmap      = m_Bitmap.GetHbitmap();

                        IntPtr              hOldBitmap      = Win32Warpper.SelectObject( hMemDC, hMemBitmap );

                        switch( aType )
                        {
                            // NONE copies pixels 1:1 from the top-left corner, so a larger image
                            // is cut off at the control's size and a smaller one leaves the rest
                            // untouched.
                            case RENDERTYPE.NONE:
                                {
                                    // 현재 사이즈와 동일하게 복사한다.
                                    Win32Warpper.BitBlt( dcContext, 0, 0, wndControl.Width, wndControl.Height,
                                                                hMemDC, 0, 0,
                                                                (uint)TernaryRasterOperations.SRCCOPY );
                                }
                                break;
                            // STRETCH scales the whole Bitmap into the control's area;
                            // COLORONCOLOR drops rows and columns instead of blending them. Any
                            // other RENDERTYPE draws nothing but still cleans up below.
                            case RENDERTYPE.STRETCH:
                                {
                                    // 보간법 적용.
                                    Win32Warpper.SetStretchBltMode( dcContext, StretchBltMode.COLORONCOLOR );
                                    // 현재 비율에 맞도록 사이즈를 보정하여 복사한다.
                                    Win32Warpper.StretchBlt( dcContext, 0, 0, wndControl.Width, wndControl.Height,
                                                                hMemDC, 0, 0, m_Bitmap.Width, m_Bitmap.Height,
                                                                (uint)TernaryRasterOperations.SRCCOPY );
                                }
                                break;
                        }

                        if( IntPtr.Zero != hMemDC )
                        {
                            // The previous bitmap is selected back before DeleteDC, so the memory
                            // bitmap is no longer selected into a DC when DeleteObject frees it.
                            Win32Warpper.SelectObject( hMemDC, hOldBitmap );
                            Win32Warpper.DeleteDC( hMemDC );
                        }
                        if( IntPtr.Zero != hMemBitmap )
                            Win32Warpper.DeleteObject( hMemBitmap );
                        if( IntPtr.Zero != dcContext )
                            gdiContext.ReleaseHdc( dcContext );
                    }
                    catch( Exception ex )
                    {
                        UtLogHandler.Instance().HandleLog( LOG_TYPE.Warning, ex, "Error" );
                    }
                }
                // The Graphics is disposed only after its HDC has been released in the try block.
                gdiContext.Dispose();
                gdiContext = null;
            }
        }


        // >>> 속성 <<<
        // 가로 해상도
        public int Width
        {
            get
            {
                return m_Width;
            }
        }

        // 세로 해상도
        public int Height
        {
            get
            {
                return m_Height;
            }
        }

        // 이미지 버퍼의 로우 피치
        public int RowPitch
        {
            get
            {
                return m_RowPitch;
            }
        }
        
        // 픽셀당 비트 수
        public int BitsPerPixel
        {
            get
            {
                return m_BitsPerPixel;
            }
        }
        
        // User Value.
        public object Tag
        {
            get
            {
                return m_Tag;
            }
            set
            {
                m_Tag   = value;
            }
        }

        public bool IsProcess
        {
            set
            {
                m_IsProcess   = value;
            }
        }

        /// <summary>
        /// The getter hands out the Bitmap that views m_ImageData, so later fills show up in it
        /// without fetching it again.
        /// </summary>
        public Bitmap GetBitmap
        {
            get
            {
                return m_Bitmap;
            }
            set
            {
                m_Bitmap    = value;
            }
        }

        /// <summary>
        /// This is the raw buffer the Bitmap draws from; Dispose passes whatever pointer it holds
        /// to VirtualFree.
        /// </summary>
        public IntPtr ImagePtr
        {
            get
            {
                return m_ImageData;
            }
            set
            {
                m_ImageData   = value;
            }
        }

        /// <summary>
        /// Write-only; FillBuffer is the only shown reader of the flip type.
        /// </summary>
        public RotateFlipType BitmapFlipType
        {
            set
            {
                m_FlipType  = value;
            }
        }
    }
}
