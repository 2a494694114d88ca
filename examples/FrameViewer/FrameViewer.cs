/*
 * Loads each image file named on the command line and shows them in a window one per second, after
 * a ThreadManager takes callbacks to create, process and paint frames. A timer feeds the images in
 * turn through AddImage, which redraws each into a 32 bpp buffer the size of the first image.
 * Invert is the processing step. Closing the form stops the timer and then disposes the manager.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using DRAVALIN.CommonUtility;
using DRAVALIN.ThreadManage;

namespace DRAVALIN.ThreadManage.Examples
{
    /// <summary>
    /// Shows image files through ThreadManager in a window, inverted, about a second apart.
    /// </summary>
    static class FrameViewer
    {
        /// <summary>
        /// Control that paints no background of its own, so it keeps the painted frame.
        /// </summary>
        class FrameControl : Control
        {
            public FrameControl()
            {
                // Opaque skips erasing the background, so the control's area is left to the
                // manager's painting; ResizeRedraw repaints the whole control whenever it is
                // resized.
                SetStyle( ControlStyles.Opaque | ControlStyles.ResizeRedraw, true );
            }
        }

        [STAThread]
        static int Main( string[] aArgs )
        {
            List<Image> _Images = new List<Image>();
            List<string> _Names = new List<string>();
            foreach( string _File in aArgs )
            {
                try
                {
                    _Images.Add( Image.FromFile( _File ) );
                    // The name is added only after its image loads, so both lists keep matching
                    // indices.
                    _Names.Add( _File );
                }
                catch( Exception _Exception )
                {
                    Console.WriteLine( "{0}: cannot be read ({1})", _File, _Exception.Message );
                }
            }
            // With no readable file there is nothing to show, so print usage and exit with code 1.
            if( 0 == _Images.Count )
            {
                Console.WriteLine( "usage: FrameViewer IMAGE..." );
                return 1;
            }

            // The first image fixes the frame size, and AddImage stretches every image to it.
            int _Width = _Images[ 0 ].Width;
            int _Height = _Images[ 0 ].Height;
            Form _Form = new Form { Text = "FrameViewer", ClientSize = new Size( _Width, _Height ) };
            FrameControl _Control = new FrameControl { Dock = DockStyle.Fill };
            _Form.Controls.Add( _Control );

            ThreadManager _Manager = new ThreadManager();
            _Manager.OnCreateFrame = ( int aWidth, int aHeight, int aBitsPerPixel, int aRowPitch, ref UTImageFrame aFrame ) =>
            {
                aFrame = new UTImageFrame();
                aFrame.Initialize( aWidth, aHeight, aBitsPerPixel, aRowPitch );
            };
            _Manager.OnProcess = Invert;
            _Manager.OnPaint = ( aFrame, hDC ) => aFrame.Paint( hDC, RENDERTYPE.STRETCH );
            _Manager.OnShowInfo = aInfo => Console.WriteLine( aInfo );
            _Manager.WindowControl = _Control;
            // Frames are 32 bits per pixel with 4 bytes per pixel in each row, so a width of 640
            // gives a row pitch of 2560.
            _Manager.Initialize( _Width, _Height, 32, _Width * 4, 0, 0 );

            // Feed the images in turn, about a second apart.
            int _Next = 0;
            Timer _Timer = new Timer { Interval = 1000 };
            _Timer.Tick += ( aSender, aArgsTick ) =>
            {
                if( _Next < _Images.Count )
                {
                    AddImage( _Manager, _Images[ _Next ], _Width, _Height, _Names[ _Next ] );
                    ++_Next;
                }
                else
                    _Timer.Stop();
            };
            // Feeding starts only once the form is on screen.
            _Form.Shown += ( aSender, aArgsShown ) => _Timer.Start();
            // The timer is stopped before the manager is disposed, so no later tick hands a buffer
            // to it.
            _Form.FormClosed += ( aSender, aArgsClosed ) => { _Timer.Stop(); _Manager.Dispose(); };

            Application.Run( _Form );
            return 0;
        }

        // Draws the image into a 32 bpp bitmap of the frame size and gives its bits to the manager.
        static void AddImage( ThreadManager aManager, Image aImage, int aWidth, int aHeight, string aName )
        {
            using( Bitmap _Bitmap = new Bitmap( aWidth, aHeight, PixelFormat.Format32bppArgb ) )
            {
                using( Graphics _Graphics = Graphics.FromImage( _Bitmap ) )
                    _Graphics.DrawImage( aImage, 0, 0, aWidth, aHeight );
                BitmapData _Data = _Bitmap.LockBits( new Rectangle( 0, 0, aWidth, aHeight ), ImageLockMode.ReadOnly, _Bitmap.PixelFormat );
                // The size is stride times rows, so 640 by 480 at 2560 bytes per row gives
                // 1,228,800 bytes. The pointer is valid only until UnlockBits and the bitmap's
                // disposal, right after this call.
                aManager.AddBuffer( _Data.Scan0, (ulong)( _Data.Stride * aHeight ), aName );
                _Bitmap.UnlockBits( _Data );
            }
        }

        // Inverts the colours of a 32 bpp frame, leaving alpha alone.
        static void Invert( UTImageFrame aFrame )
        {
            for( int y = 0; y < aFrame.Height; ++y )
            {
                for( int x = 0; x < aFrame.Width; ++x )
                {
                    int _Offset = y * aFrame.RowPitch + 4 * x;
                    // XOR with 0x00FFFFFF flips the low three bytes and leaves the top one, so
                    // 0xFF102030 becomes 0xFFEFDFCF.
                    Marshal.WriteInt32( aFrame.ImagePtr, _Offset, Marshal.ReadInt32( aFrame.ImagePtr, _Offset ) ^ 0x00FFFFFF );
                }
            }
        }
    }
}
