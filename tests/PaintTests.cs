using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DRAVALIN.CommonUtility;
using DRAVALIN.ThreadManage;
using Xunit;

public class PaintTests
{
    class OpaqueControl : Control
    {
        public OpaqueControl() { SetStyle( ControlStyles.Opaque, true ); }
    }

    [Fact]
    public void StretchPaintColoursTheControl()
    {
        using( var form = new Form { ClientSize = new Size( 200, 150 ), StartPosition = FormStartPosition.Manual, Location = new Point( 10, 10 ) } )
        {
            var control = new OpaqueControl { Dock = DockStyle.Fill };
            form.Controls.Add( control );
            form.Show();
            for( int i = 0; i < 20; ++i ) { Application.DoEvents(); System.Threading.Thread.Sleep( 20 ); }

            var frame = new UTImageFrame();
            Assert.True( frame.Initialize( 8, 6, 32, 32 ) );
            var pixels = new int[ 8 * 6 ];
            for( int i = 0; i < pixels.Length; ++i ) pixels[ i ] = unchecked( (int)0xFF20C040 );
            var handle = GCHandle.Alloc( pixels, GCHandleType.Pinned );
            frame.FillBuffer( handle.AddrOfPinnedObject(), (ulong)( pixels.Length * 4 ) );
            handle.Free();

            IntPtr hDC = Win32Warpper.GetDC( control.Handle );
            frame.Paint( hDC, RENDERTYPE.STRETCH );
            Win32Warpper.ReleaseDC( control.Handle, hDC );
            for( int i = 0; i < 5; ++i ) { Application.DoEvents(); System.Threading.Thread.Sleep( 20 ); }

            Point p = control.PointToScreen( new Point( 100, 75 ) );
            using( var shot = new Bitmap( 1, 1 ) )
            {
                using( var g = Graphics.FromImage( shot ) ) g.CopyFromScreen( p, Point.Empty, new Size( 1, 1 ) );
                Assert.Equal( Color.FromArgb( 0x20, 0xC0, 0x40 ).ToArgb(), shot.GetPixel( 0, 0 ).ToArgb() );
            }
            frame.Dispose();
        }
    }
}
