/*
 * Drives ProcessThread by setting its signal once per step. Each signal asks OnGetBuffer for a
 * frame and passes a non-null frame to OnProcess. An exception from OnProcess is logged, and the
 * thread goes on to the next signal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DRAVALIN.ThreadManage;
using Xunit;

public class ProcessThreadTests
{
    [Fact]
    public void EachSignalProcessesTheFrameItGetsAndSurvivesAnError()
    {
        var _Signal = new AutoResetEvent( false );
        var _Thread = new ProcessThread( null, _Signal );
        var _Next = new Queue<string>( new[] { "one", null, "bad", "two" } );
        var _Seen = new List<object>();
        var _Done = new AutoResetEvent( false );
        TextWriter _Error = Console.Error;
        var _Log = new StringWriter();
        _Thread.OnGetBuffer = ( ref UTImageFrame aFrame ) =>
        {
            string _Tag = _Next.Dequeue();
            aFrame = ( null == _Tag ) ? null : new UTImageFrame { Tag = _Tag };
            // A null frame never reaches OnProcess, so the step is marked done here instead.
            if( null == _Tag ) _Done.Set();
        };
        _Thread.OnProcess = aFrame =>
        {
            _Seen.Add( ( null == aFrame ) ? null : aFrame.Tag );
            _Done.Set();
            if( "bad".Equals( aFrame.Tag ) ) throw new InvalidOperationException( "process failed" );
        };
        // Log lines go to standard error, which is captured here.
        Console.SetError( _Log );
        try
        {
            for( int i = 0; i < 4; ++i )
            {
                _Signal.Set();
                Assert.True( _Done.WaitOne( 10000 ) );
            }
            _Thread.Dispose();
        }
        finally
        {
            Console.SetError( _Error );
        }
        // The null step adds nothing, and "two" still follows the failed "bad".
        Assert.Equal( new object[] { "one", "bad", "two" }, _Seen.ToArray() );
        Assert.Contains( "Warning", _Log.ToString() );
        Assert.Contains( "process failed", _Log.ToString() );
    }
}
