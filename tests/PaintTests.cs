/*
 * Checks on the real screen that frames reach a window. A ThreadManager paints queued frames
 * stretched into a control through OnPaint and repaints them on the control's own Paint event.
 * UTImageFrame.Paint with RENDERTYPE.NONE draws a frame unscaled. Colours are checked by copying
 * single pixels off the screen, so the form must stay visible and uncovered, and Pump gives
 * pending messages time to be handled before each check.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using DRAVALIN.CommonUtility;
using DRAVALIN.ThreadManage;
using Xunit;

public class PaintTests
{
    class OpaqueControl : Control
    {
        /// <summary>
        /// Opaque stops WinForms from painting the background, so a cleared or painted control
        /// keeps its pixels until something draws over them.
        /// </summary>
        public OpaqueControl() { SetStyle( ControlStyles.Opaque, true ); }
    }

    /// <summary>
    /// Every channel differs between the two colours and black, so a leftover frame or a wrong
    /// colour fails the check.
    /// </summary>
    static readonly Color GREEN = Color.FromArgb( 0x20, 0xC0, 0x40 ), RED = Color.FromArgb( 0xD0, 0x30, 0x10 );

    static void Pump()
    {
        for( int i = 0; i < 10; ++i ) { Application.DoEvents(); Thread.Sleep( 20 ); }
    }

    static Color ScreenColour( Control aControl, int aX, int aY )
    {
        using( var _Shot = new Bitmap( 1, 1 ) )
        {
            using( var _Graphics = Graphics.FromImage( _Shot ) )
                _Graphics.CopyFromScreen( aControl.PointToScreen( new Point( aX, aY ) ), Point.Empty, new Size( 1, 1 ) );
            return _Shot.GetPixel( 0, 0 );
        }
    }

    static void Clear( Control aControl )
    {
        using( var _Graphics = aControl.CreateGraphics() ) _Graphics.Clear( Color.Black );
        Pump();
        Assert.Equal( Color.Black.ToArgb(), ScreenColour( aControl, 100, 75 ).ToArgb() );
    }

    static byte[] Filled( Color aColour, int aPixels )
    {
        var _Data = new byte[ aPixels * 4 ];
        for( int i = 0; i < _Data.Length; i += 4 )
            BitConverter.GetBytes( aColour.ToArgb() ).CopyTo( _Data, i );
        return _Data;
    }

    [Fact]
    public void FramesArePaintedIntoTheWindowControl()
    {
        using( var _Form = new Form { ClientSize = new Size( 200, 150 ), StartPosition = FormStartPosition.Manual, Location = new Point( 10, 10 ) } )
        {
            var _Control = new OpaqueControl { Dock = DockStyle.Fill };
            _Form.Controls.Add( _Control );
            _Form.Show();
            Pump();
            Clear( _Control );

            var _Manager = new ThreadManager();
            var _Painted = new ManualResetEventSlim();
            IntPtr _PaintedDC = IntPtr.Zero;
            _Manager.OnCreateFrame = ( int aWidth, int aHeight, int aBpp, int aPitch, ref UTImageFrame aFrame ) =>
                { aFrame = new UTImageFrame(); aFrame.Initialize( aWidth, aHeight, aBpp, aPitch ); };
            // The 8 x 6 frame is stretched over the 200 x 150 client area, so the sampled point at
            // its centre shows the frame colour.
            _Manager.OnPaint = ( aFrame, hDC ) => { _PaintedDC = hDC; aFrame.Paint( hDC, RENDERTYPE.STRETCH ); _Painted.Set(); };
            _Manager.WindowControl = _Control;
            try
            {
                // One frame in the queue: the second colour reuses the frame that painted the first.
                Assert.True( _Manager.Initialize( 8, 6, 32, 32, 1, 1 ) );
                foreach( Color _Colour in new[] { GREEN, RED } )
                {
                    _Painted.Reset();
                    // 48 pixels are 8 x 6, and 192 bytes are 48 x 4, matching pitch 32 over 6
                    // rows; the array is unpinned as soon as AddBuffer returns.
                    var _Data = GCHandle.Alloc( Filled( _Colour, 48 ), GCHandleType.Pinned );
                    _Manager.AddBuffer( _Data.AddrOfPinnedObject(), 192, _Colour );
                    _Data.Free();
                    Assert.True( _Painted.Wait( 10000 ) );
                    Assert.NotEqual( IntPtr.Zero, _PaintedDC );
                    Pump();
                    Assert.Equal( _Colour.ToArgb(), ScreenColour( _Control, 100, 75 ).ToArgb() );

                    // The control's own Paint event repaints the last frame.
                    Clear( _Control );
                    _Painted.Reset();
                    _Control.Invalidate();
                    Pump();
                    Assert.True( _Painted.IsSet );
                    Assert.Equal( _Colour.ToArgb(), ScreenColour( _Control, 100, 75 ).ToArgb() );
                }
            }
            finally
            {
                _Manager.Dispose();
            }

            // NONE draws the frame unscaled from the top-left.
            Clear( _Control );
            var _Frame = new UTImageFrame();
            // 20 x 10 pixels at pitch 80, filled with 200 green pixels, which is 800 bytes.
            _Frame.Initialize( 20, 10, 32, 80 );
            Marshal.Copy( Filled( GREEN, 200 ), 0, _Frame.ImagePtr, 800 );
            IntPtr _DC = Win32Warpper.GetDC( _Control.Handle );
            _Frame.Paint( _DC, RENDERTYPE.NONE );
            Win32Warpper.ReleaseDC( _Control.Handle, _DC );
            Pump();
            // (10, 5) lies inside the 20 x 10 frame and (100, 75) lies outside it, so green at one
            // and black at the other shows there was no scaling.
            Assert.Equal( GREEN.ToArgb(), ScreenColour( _Control, 10, 5 ).ToArgb() );
            Assert.Equal( Color.Black.ToArgb(), ScreenColour( _Control, 100, 75 ).ToArgb() );
            _Frame.Dispose();
        }
    }
}
