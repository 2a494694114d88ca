/*
 * Exercises ThreadManager on a 4 x 2, 32 bpp format. Frames come from an OnCreateFrame hook that
 * records them, data is pushed through AddBuffer from pinned arrays, and the outcome is read from
 * the callbacks. The tests cover a frame's path from idle through processing and painting back to
 * idle, and OnAddBuffer refusing a buffer. They also cover the argument checks and default queue
 * length of Initialize, dropping when no frame is idle, and callbacks that block on other threads
 * without stalling the manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using DRAVALIN.ThreadManage;
using Xunit;

public class ThreadManagerTests
{
    // 4 x 2 pixels at 32 bpp.
    const int WIDTH = 4, HEIGHT = 2, PITCH = WIDTH * 4, SIZE = PITCH * HEIGHT;

    /// <summary>
    /// Frames get the geometry the manager asks for and are added to the list, so a test can count
    /// how many Initialize created.
    /// </summary>
    static ThreadManager NewManager( List<UTImageFrame> aCreated )
    {
        var _Manager = new ThreadManager();
        _Manager.OnCreateFrame = ( int aWidth, int aHeight, int aBpp, int aPitch, ref UTImageFrame aFrame ) =>
        {
            aFrame = new UTImageFrame();
            aFrame.Initialize( aWidth, aHeight, aBpp, aPitch );
            lock( aCreated ) aCreated.Add( aFrame );
        };
        return _Manager;
    }

    static byte[] Bytes( UTImageFrame aFrame )
    {
        var _Bytes = new byte[ SIZE ];
        Marshal.Copy( aFrame.ImagePtr, _Bytes, 0, SIZE );
        return _Bytes;
    }

    /// <summary>
    /// Without aIsProcess, the overload that takes no flag is used; aSize lets a test pass a size
    /// other than the array's, such as 0. The array is unpinned right after AddBuffer returns.
    /// </summary>
    static void Add( ThreadManager aManager, byte[] aData, object aTag, bool? aIsProcess = null, ulong? aSize = null )
    {
        var _Handle = GCHandle.Alloc( aData, GCHandleType.Pinned );
        ulong _Size = aSize ?? (ulong)aData.Length;
        if( null == aIsProcess )
            aManager.AddBuffer( _Handle.AddrOfPinnedObject(), _Size, aTag );
        else
            aManager.AddBuffer( _Handle.AddrOfPinnedObject(), _Size, aIsProcess.Value, aTag );
        _Handle.Free();
    }

    static byte[] Filled( byte aValue )
    {
        var _Data = new byte[ SIZE ];
        // Filled(v) holds v, v + 1, ..., v + 31, with bytes wrapping past 255, so each start value
        // gives a distinct pattern.
        for( int i = 0; i < SIZE; ++i ) _Data[ i ] = (byte)( aValue + i );
        return _Data;
    }

    [Fact]
    public void BuffersAreProcessedPaintedAndReturnedToIdle()
    {
        var _Manager = NewManager( new List<UTImageFrame>() );
        var _Processed = new Dictionary<object, byte[]>();
        var _Painted = new List<string>();
        string _Info = null;
        var _AllIdle = new ManualResetEventSlim();
        _Manager.OnProcess = aFrame =>
        {
            lock( _Processed ) _Processed[ aFrame.Tag ] = Bytes( aFrame );
            if( "c".Equals( aFrame.Tag ) ) throw new InvalidOperationException( "process failed" );
        };
        // No WindowControl is set, so the DC handed to OnPaint is zero, which the expected "paint
        // a 0" lines record.
        _Manager.OnPaint = ( aFrame, hDC ) => { lock( _Painted ) _Painted.Add( "paint " + aFrame.Tag + " " + hDC ); };
        _Manager.OnPaintToSharpDX = aBitmap => { lock( _Painted ) _Painted.Add( "bitmap " + aBitmap.Width ); };
        _Manager.OnPaintToUTLibrary = aFrame => { lock( _Painted ) _Painted.Add( "frame " + aFrame.Tag ); };
        // "Idle Frame:5" in the info text marks all five frames as back in idle.
        _Manager.OnShowInfo = aInfo => { _Info = aInfo; if( aInfo.Contains( "Idle Frame:5" ) ) _AllIdle.Set(); };
        try
        {
            // Arguments are width, height, bpp, pitch, frame count and thread count: here five
            // frames and two threads.
            Assert.True( _Manager.Initialize( WIDTH, HEIGHT, 32, PITCH, 5, 2 ) );
            Add( _Manager, Filled( 10 ), "a" );
            Add( _Manager, Filled( 100 ), "b" );
            // A frame whose processing fails is still painted and returned.
            Add( _Manager, Filled( 50 ), "c" );

            Assert.True( _AllIdle.Wait( 10000 ), _Info );
            Assert.Equal( Filled( 10 ), _Processed[ "a" ] );
            Assert.Equal( Filled( 100 ), _Processed[ "b" ] );
            // The lines are sorted because two threads finish in any order; each frame, "c"
            // included, reaches all three paint targets once, and the bitmap is 4 pixels wide.
            Assert.Equal( new[] { "bitmap 4", "bitmap 4", "bitmap 4", "frame a", "frame b", "frame c", "paint a 0", "paint b 0", "paint c 0" },
                _Painted.OrderBy( aLine => aLine ).ToArray() );
        }
        finally
        {
            _Manager.Dispose();
        }
    }

    [Fact]
    public void OnAddBufferDecidesWhetherTheFrameIsProcessed()
    {
        var _Manager = NewManager( new List<UTImageFrame>() );
        var _Given = new List<string>();
        bool _Accept = false;
        object _ProcessedTag = null;
        var _Processed = new ManualResetEventSlim();
        _Manager.OnAddBuffer = ( aRawData, aDataSize, aIsProcess, aTag, aFrame ) =>
        {
            _Given.Add( aTag + " " + aIsProcess );
            aFrame.Tag = aTag;
            return _Accept;
        };
        _Manager.OnProcess = aFrame => { _ProcessedTag = aFrame.Tag; _Processed.Set(); };
        try
        {
            // One frame: a refused buffer must give it back to idle for the next one.
            Assert.True( _Manager.Initialize( WIDTH, HEIGHT, 32, PITCH, 1, 1 ) );
            // With a single frame, a refused "no" must go back to idle, or "yes" would find no
            // frame and never be processed.
            Add( _Manager, Filled( 1 ), "no", true );
            Add( _Manager, Filled( 2 ), "no again" );
            _Accept = true;
            Add( _Manager, Filled( 3 ), "yes", true );

            Assert.True( _Processed.Wait( 10000 ) );
            Assert.Equal( "yes", _ProcessedTag );
            // The flag reaches OnAddBuffer as given, and the overload without it passes false.
            Assert.Equal( new[] { "no True", "no again False", "yes True" }, _Given.ToArray() );
        }
        finally
        {
            _Manager.Dispose();
        }
    }

    [Fact]
    public void InitializeRefusesNonPositiveSizesAndDefaultsTheQueue()
    {
        foreach( var _Args in new[] { new[] { 0, HEIGHT, 32, PITCH }, new[] { WIDTH, -1, 32, PITCH },
            new[] { WIDTH, HEIGHT, 0, PITCH }, new[] { WIDTH, HEIGHT, 32, 0 } } )
        {
            var _Created = new List<UTImageFrame>();
            var _Refused = NewManager( _Created );
            Assert.False( _Refused.Initialize( _Args[ 0 ], _Args[ 1 ], _Args[ 2 ], _Args[ 3 ], 5, 1 ) );
            // No frame is created when the arguments are refused.
            Assert.Empty( _Created );
            _Refused.Dispose();
        }

        var _Frames = new List<UTImageFrame>();
        var _Manager = NewManager( _Frames );
        try
        {
            // A frame count of 0 falls back to 5, so 5 + 1 = 6 frames are created.
            Assert.True( _Manager.Initialize( WIDTH, HEIGHT, 32, PITCH, 0, 1 ) );
            // Five queued frames, and one that keeps the last painted image.
            Assert.Equal( 6, _Frames.Count );
        }
        finally
        {
            _Manager.Dispose();
        }
    }

    [Fact]
    public void AddBufferIgnoresEmptyBuffersAndDropsWhenNoFrameIsIdle()
    {
        var _Manager = NewManager( new List<UTImageFrame>() );
        int _Given = 0;
        var _Release = new ManualResetEventSlim();
        var _Painted = new List<object>();
        var _AllPainted = new CountdownEvent( 3 );
        _Manager.OnAddBuffer = ( aRawData, aDataSize, aIsProcess, aTag, aFrame ) => { _Given++; aFrame.Tag = aTag; return true; };
        // Processing blocks until released, so the single thread stays on the first frame while
        // the others queue.
        _Manager.OnProcess = aFrame => _Release.Wait( 10000 );
        _Manager.OnPaint = ( aFrame, hDC ) => { _Painted.Add( aFrame.Tag ); _AllPainted.Signal(); };
        try
        {
            // Three frames for one thread: the two that wait for it are processed after the first.
            Assert.True( _Manager.Initialize( WIDTH, HEIGHT, 32, PITCH, 3, 1 ) );
            _Manager.AddBuffer( IntPtr.Zero, SIZE, "zero pointer" );
            Add( _Manager, Filled( 1 ), "zero size", null, 0 );
            // A zero pointer or a zero size is ignored before OnAddBuffer is called.
            Assert.Equal( 0, _Given );

            Add( _Manager, Filled( 1 ), "held" );
            Add( _Manager, Filled( 2 ), "waits" );
            Add( _Manager, Filled( 3 ), "waits too" );
            Add( _Manager, Filled( 4 ), "dropped" );
            // With "held" processing and two frames queued, no frame is idle for "dropped", so
            // OnAddBuffer is not called for it and the count stays at 3.
            Assert.Equal( 3, _Given );

            _Release.Set();
            Assert.True( _AllPainted.Wait( 10000 ) );
            Assert.Equal( new object[] { "held", "waits", "waits too" }, _Painted.ToArray() );
        }
        finally
        {
            // Released again here so a failed assertion does not leave the thread blocked in
            // OnProcess while Dispose runs.
            _Release.Set();
            _Manager.Dispose();
        }
    }

    [Fact]
    public void CallbacksRunWithoutHoldingTheQueues()
    {
        var _Manager = NewManager( new List<UTImageFrame>() );
        var _Painting = new ManualResetEventSlim();
        var _ThirdProcessed = new ManualResetEventSlim();
        var _InfoShown = new ManualResetEventSlim();
        bool _PaintWaited = false, _InfoWaited = false;
        // The first paint and the first info wait for other threads, as callbacks that marshal to a busy thread do.
        _Manager.OnProcess = aFrame => { if( "c".Equals( aFrame.Tag ) ) _ThirdProcessed.Set(); };
        // Painting "a" waits for "c" to be processed, which can only happen if painting does not
        // hold what processing needs.
        _Manager.OnPaint = ( aFrame, hDC ) =>
        {
            if( "a".Equals( aFrame.Tag ) ) { _Painting.Set(); _PaintWaited = _ThirdProcessed.Wait( 5000 ); }
        };
        _Manager.OnShowInfo = aInfo =>
        {
            // The first info call adds "d" from another thread and waits for it, so AddBuffer must
            // not be blocked while OnShowInfo runs.
            if( !_InfoShown.IsSet ) _InfoWaited = Task.Run( () => Add( _Manager, Filled( 4 ), "d" ) ).Wait( 5000 );
            _InfoShown.Set();
        };
        try
        {
            Assert.True( _Manager.Initialize( WIDTH, HEIGHT, 32, PITCH, 3, 1 ) );
            Add( _Manager, Filled( 1 ), "a" );
            // "b" and "c" are added only once "a" is being painted.
            Assert.True( _Painting.Wait( 10000 ) );
            // While "a" is painted, the one thread processes "b" and hands it on, then "c".
            Add( _Manager, Filled( 2 ), "b" );
            Add( _Manager, Filled( 3 ), "c" );

            Assert.True( _InfoShown.Wait( 20000 ) );
            Assert.True( _PaintWaited );
            Assert.True( _InfoWaited );
        }
        finally
        {
            _Manager.Dispose();
        }
    }
}
