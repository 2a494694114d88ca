/*
 * Moves image frames through a fixed pool. A frame starts in the idle queue and AddBuffer fills it
 * from a raw buffer and moves it to the standby queue. Worker threads take it through
 * HandleOnGetBuffer and process it in HandleOnProcess, a DisplayThread paints it, and RollBack
 * returns it to idle. A counting semaphore, released once per standby frame, is shared with every
 * ProcessThread. Initialize must run before AddBuffer because it creates the pool, semaphore and
 * threads, and OnCreateFrame must be set before it, or the pool stays empty and every buffer is
 * discarded. HandleOnPaint also keeps a copy of the last painted frame, which is redrawn when the
 * attached control repaints.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using DRAVALIN.CommonUtility;
using DRAVALIN.Diagnostics;

namespace DRAVALIN.ThreadManage
{
    /// <summary>
    /// Class for Queue.
    /// </summary>
    public class ThreadManager
    {
        #region Constructors and Destructor
        /// <summary>
        /// Constructor.
        /// </summary>
        public ThreadManager()
        {
            m_QueueSize = 0;
            m_Event = null;
            m_ProcessThreadArray = null;
            m_DisplayThread = null;
            m_LastImage = null;
            // Counters start at zero; Initialize later seeds IdleFrame with the pool size.
            m_ManageInfo = new ManageInfo();

            m_FrameQueue = new Queue<UTImageFrame>();
            m_StandbyQueue = new Queue<UTImageFrame>();

            m_DelegateOnCreateFrame = null;
            m_DelegateOnAddBuffer = null;
            m_DelegateOnProcess = null;
            m_DelegateOnPaint = null;
            m_DelegateOnPaintToSharpDX = null;
            m_DelegateOnPaintToUTLibrary = null;
            m_DelegateOnShowInfo = null;
            m_DelegateOnShowMessage = null;
            m_WindowControl = null;

            m_InfoBuilder = new StringBuilder(2048);

            // Created once so the same delegate instance can be removed from and added to
            // WindowControl.Paint.
            m_PaintEventHandler = new PaintEventHandler(HandleOnWindowControlPaint);
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~ThreadManager()
        {
            Dispose();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Free the managed and unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Workers are disposed first, then the display thread they hand frames to, then the
            // semaphore they were constructed with.
            if( null != m_ProcessThreadArray )
            {
                foreach( ProcessThread _Thread in m_ProcessThreadArray )
                {
                    if( null != _Thread )
                    {
                        _Thread.OnGetBuffer = null;
                        _Thread.OnProcess = null;
                        _Thread.Dispose();
                    }
                }
                Array.Clear( m_ProcessThreadArray, 0, m_ProcessThreadArray.Length );
            }
            m_ProcessThreadArray = null;

            if( null != m_DisplayThread )
            {
                m_DisplayThread.Dispose();
            }
            m_DisplayThread = null;

            if( null != m_Event )
            {
                // A final Release adds one count to the semaphore shared with the workers before
                // the reference is dropped.
                m_Event.Release();
                m_Event = null;
            }

            if( null != m_FrameQueue )
            {
                m_FrameQueue.Clear();
            }
            m_FrameQueue = null;

            if( null != m_StandbyQueue )
            {
                m_StandbyQueue.Clear();
            }
            m_StandbyQueue = null;

            m_DelegateOnCreateFrame = null;
            m_DelegateOnAddBuffer = null;
            m_DelegateOnProcess = null;
            m_DelegateOnPaint = null;
            m_DelegateOnPaintToSharpDX = null;
            m_DelegateOnPaintToUTLibrary = null;
            m_DelegateOnShowInfo = null;
            m_DelegateOnShowMessage = null;
            if( null != m_InfoBuilder )
            {
                m_InfoBuilder.Length = 0;
            }
            m_InfoBuilder = null;
            m_WindowControl = null;
            m_Handle = IntPtr.Zero;

            // The repaint copy owns its own data and is disposed here, while pooled frames in the
            // queues are only cleared.
            if( null != m_LastImage )
            {
                m_LastImage.Dispose();
            }
            m_LastImage = null;
        }
        /// <summary>
        /// Initialize class.
        /// </summary>
        /// <param name="aWidth">Width.</param>
        /// <param name="aHeight">Height.</param>
        /// <param name="aBitsPerPixel">Bits per pixel.</param>
        /// <param name="aRowPitch">Row pitch.</param>
        /// <param name="aQueueSize">Queue size.</param>
        /// <param name="aThreadCount">Thread count.</param>
        /// <returns>Return if related methods are successful or not.</returns>
        public bool Initialize( int aWidth, int aHeight, int aBitsPerPixel, int aRowPitch,
            int aQueueSize, int aThreadCount )
        {
            bool _IsSuccessful = false;

            // Any non-positive dimension leaves the manager unchanged and returns false; a null
            // queue means Dispose has already run.
            if( ( null != m_FrameQueue )
                && ( 0 < aWidth ) && ( 0 < aHeight ) && ( 0 < aBitsPerPixel ) && ( 0 < aRowPitch ) )
            {
                m_Width = aWidth;
                m_Height = aHeight;
                m_BitsPerPixel = aBitsPerPixel;
                m_RowPitch = aRowPitch;
                // Example: aQueueSize 0 gives DEFAULT_QUEUE_SIZE, 5 frames; aThreadCount 0 on an
                // 8-processor machine gives 4 * 8 = 32 workers.
                m_QueueSize = ( 0 < aQueueSize ) ? aQueueSize : DEFAULT_QUEUE_SIZE;
                int _ThreadCount = ( 0 < aThreadCount ) ? aThreadCount : ( 4 * Environment.ProcessorCount );

                // Re-initialising disposes only the frames that are idle at this moment; frames in
                // standby, processing or display are not disposed here.
                if( 0 < m_FrameQueue.Count )
                {
                    foreach( UTImageFrame _Frame in m_FrameQueue )
                    {
                        _Frame.Dispose();
                    }
                    m_FrameQueue.Clear();
                }

                // Each slot calls OnCreateFrame, and a slot left null is skipped, so the pool
                // holds only the frames the delegate actually created.
                for( int i = 0; i < m_QueueSize; ++i )
                {
                    UTImageFrame _Frame = null;
                    if( null != m_DelegateOnCreateFrame )
                        m_DelegateOnCreateFrame( aWidth, aHeight, aBitsPerPixel, aRowPitch, ref _Frame );
                    if( null != _Frame )
                        m_FrameQueue.Enqueue( _Frame );
                }

                // The last-image copy is recreated so its size matches the new dimensions; without
                // OnCreateFrame it stays null until HandleOnPaint builds one.
                if( null != m_LastImage )
                    m_LastImage.Dispose();
                m_LastImage = null;
                if( null == m_LastImage )
                {
                    if( null != m_DelegateOnCreateFrame )
                        m_DelegateOnCreateFrame( aWidth, aHeight, aBitsPerPixel, aRowPitch, ref m_LastImage );
                }

                // Created only once with an initial count of zero; later Initialize calls keep the
                // same semaphore and whatever count it has.
                if( null == m_Event )
                    m_Event = new Semaphore( 0, int.MaxValue );

                // Old workers are disposed and replaced, so each Initialize leaves _ThreadCount
                // new workers.
                if( null != m_ProcessThreadArray )
                {
                    foreach( ProcessThread _Thread in m_ProcessThreadArray )
                    {
                        if( null != _Thread )
                        {
                            _Thread.OnGetBuffer = null;
                            _Thread.OnProcess = null;
                            _Thread.Dispose();
                        }
                    }
                    Array.Clear( m_ProcessThreadArray, 0, m_ProcessThreadArray.Length );
                    m_ProcessThreadArray = null;
                }

                if( null == m_ProcessThreadArray )
                    m_ProcessThreadArray = new ProcessThread[ _ThreadCount ];

                for( int i = 0; i < _ThreadCount; ++i )
                {
                    ProcessThread _Thread;

                    // Every worker is constructed with the same semaphore, which AddBuffer
                    // releases once per standby frame.
                    m_ProcessThreadArray[ i ] = _Thread = new ProcessThread( this, m_Event );

                    _Thread.OnGetBuffer = HandleOnGetBuffer;
                    _Thread.OnProcess = HandleOnProcess;
                }

                // The display thread is created only once and survives re-initialisation.
                if( null == m_DisplayThread )
                {
                    m_DisplayThread = new DisplayThread( this );

                    m_DisplayThread.OnPaint = HandleOnPaint;
                }

                // IdleFrame is seeded with the requested pool size; ShowInfo later recounts it
                // from the queue.
                m_ManageInfo.IdleFrame = m_QueueSize;
                m_ManageInfo.StandbyFrame = 0;

                m_ManageInfo.ProcessingFrame = 0;
                m_ManageInfo.DisplayFrame = 0;

                m_ManageInfo.PreviousSemaphoreCount = 0;

                // Standby is cleared without disposing its frames, dropping any left waiting from
                // a previous run.
                m_StandbyQueue.Clear();

                _IsSuccessful = true;

                m_Count = 0;
            }
            return _IsSuccessful;
        }
        /// <summary>
        /// Add frame into queue by buffer.
        /// </summary>
        /// <param name="aRawData">Raw data.</param>
        /// <param name="aDataSize">Data size.</param>
        /// <param name="aTag">Tag.</param>
        public void AddBuffer( IntPtr aRawData, ulong aDataSize, object aTag )
        {
            // Counts buffers offered through this overload; Initialize resets it to zero.
            m_Count++;
            AddBuffer( aRawData, aDataSize, false, aTag );
        }
        /// <summary>
        /// Add frame into queue by buffer.
        /// </summary>
        /// <param name="aRawData">Raw data.</param>
        /// <param name="aDataSize">Data size.</param>
        /// <param name="aIsProcess">Process or not.</param>
        /// <param name="aTag">Tag.</param>
        public void AddBuffer( IntPtr aRawData, ulong aDataSize, bool aIsProcess, object aTag )
        {
            // Calls with a null pointer, a zero size or after Dispose are ignored and nothing is
            // copied.
            if( ( null != m_FrameQueue )
                && ( null != m_StandbyQueue )
                && ( IntPtr.Zero != aRawData )
                && ( 0UL < aDataSize ) )
            {
                UTImageFrame _Frame = null;

                Monitor.Enter( m_FrameQueue );
                try
                {
                    // When every pool frame is busy the idle queue is empty, _Frame stays null and
                    // this buffer is dropped instead of waiting.
                    if( 0 < m_FrameQueue.Count )
                        _Frame = m_FrameQueue.Dequeue();
                }
                catch( Exception _Exception )
                {
                    UtLogHandler.Instance().HandleLog( LOG_TYPE.LOG_ERROR, _Exception, "Error" );
                    _Frame = null;
                }
                Monitor.Exit( m_FrameQueue );

                if( null != _Frame )
                {
                    bool _IsExec = false;

                    // A custom OnAddBuffer replaces the default path, which copies the data and
                    // sets IsProcess and Tag itself; either way the boolean result decides whether
                    // the frame is queued.
                    if( null != m_DelegateOnAddBuffer )
                        _IsExec = m_DelegateOnAddBuffer( aRawData, aDataSize, aIsProcess, aTag, _Frame );
                    else
                    {
                        _IsExec = _Frame.FillBuffer( aRawData, aDataSize );
                        _Frame.IsProcess = aIsProcess;
                        _Frame.Tag = aTag;
                    }

                    // Only a filled frame reaches standby; a failed fill returns the frame to the
                    // idle queue below, so the pool does not shrink.
                    if( _IsExec )
                    {
                        // The frame is enqueued before Release, so standby already holds it when
                        // the semaphore count rises.
                        Monitor.Enter( m_StandbyQueue );
                        m_StandbyQueue.Enqueue( _Frame );
                        Monitor.Exit( m_StandbyQueue );

                        try
                        {
                            // Release returns the count before releasing, so adding one stores the
                            // count after it; example: a previous count of 2 records 3.
                            if( null != m_Event )
                                m_ManageInfo.PreviousSemaphoreCount = m_Event.Release() + 1;
                        }
                        catch( Exception _Exception )
                        {
                            UtLogHandler.Instance().HandleLog( LOG_TYPE.LOG_ERROR, _Exception, "Error" );
                        }
                    }
                    else
                    {
                        Monitor.Enter( m_FrameQueue );
                        m_FrameQueue.Enqueue( _Frame );
                        Monitor.Exit( m_FrameQueue );
                    }
                }
            }
        }
        /// <summary>
        /// Rollback the buffer to the idle buffer queue.
        /// </summary>
        /// <param name="aFrame">Frame to be rollbacked.</param>
        public void RollBack( UTImageFrame aFrame )
        {
            // Returns a frame to the idle pool for AddBuffer to reuse; DisplayThread calls it
            // after painting, and HandleOnProcess calls it when there is no display thread.
            if( ( null != m_FrameQueue )
                && ( null != aFrame ) )
            {
                Monitor.Enter( m_FrameQueue );
                m_FrameQueue.Enqueue( aFrame );
                Monitor.Exit( m_FrameQueue );
                // Status is refreshed on every return, once per frame that completes the pipeline.
                ShowInfo();
            }
        }
        #endregion

        #region Event Handler
        /// <summary>
        /// Return the first images of queue.
        /// This method is for ProcessThread.OnGetBuffer.
        /// </summary>
        /// <param name="aFrame">Frame to process.</param>
        protected void HandleOnGetBuffer( ref UTImageFrame aFrame )
        {
            // Cleared first, so the caller sees null when standby is empty or the dequeue fails.
            aFrame = null;

            // If the queue is empty by the time Dequeue runs, it throws, the error is logged and
            // aFrame stays null.
            if( ( null != m_StandbyQueue )
                && ( 0 < m_StandbyQueue.Count ) )
            {
                Monitor.Enter( m_StandbyQueue );
                try
                {
                    aFrame = m_StandbyQueue.Dequeue();
                }
                catch( Exception _Exception )
                {
                    UtLogHandler.Instance().HandleLog( LOG_TYPE.LOG_ERROR, _Exception, "Error" );
                }
                Monitor.Exit( m_StandbyQueue );
            }
        }
        /// <summary>
        /// Process the frame.
        /// This method is for ProcessThread.OnProcess.
        /// </summary>
        /// <param name="aFrame">Frame to be processed.</param>
        protected void HandleOnProcess( UTImageFrame aFrame )
        {
            if( null != aFrame )
            {
                try
                {
                    // The frame's own monitor is held through processing and the hand-off, so
                    // HandleOnPaint, which locks the same frame, cannot paint it until this method
                    // has finished.
                    Monitor.Enter( aFrame );
                    if( null != m_DelegateOnProcess )
                        m_DelegateOnProcess( aFrame );
                }
                catch( Exception _Exception )
                {
                    UtLogHandler.Instance().HandleLog( LOG_TYPE.LOG_ERROR, _Exception, "Error" );
                }
                finally
                {
                    if( null != aFrame )
                    {
                        // The hand-off runs in finally, so a frame whose processing threw still
                        // moves on instead of leaving the pool.
                        if( null != m_DisplayThread )
                        {
                            m_DisplayThread.AddFrame( aFrame );
                        }
                        else
                        {
                            RollBack( aFrame );
                        }
                    }
                    Monitor.Exit( aFrame );
                }
            }
        }
        /// <summary>
        /// Paint UI.
        /// This method is for DisplayThread.OnPaint.
        /// </summary>
        /// <param name="aFrame">Frame to be painted.</param>
        protected void HandleOnPaint( UTImageFrame aFrame )
        {
            if( null != aFrame )
            {
                Monitor.Enter( aFrame );

                // Built here when Initialize left it null, using the dimensions stored by
                // Initialize; without OnCreateFrame the fallback creates a plain UTImageFrame.
                if( null == m_LastImage )
                {
                    if( null != m_DelegateOnCreateFrame )
                        m_DelegateOnCreateFrame( m_Width, m_Height, m_BitsPerPixel, m_RowPitch, ref m_LastImage );
                    else
                    {
                        m_LastImage = new UTImageFrame();
                        m_LastImage.Initialize( m_Width, m_Height, m_BitsPerPixel, m_RowPitch );
                    }
                }
                // Each painted frame is copied first, so a later window repaint can redraw the
                // most recent image after this frame has gone back to the pool.
                aFrame.CopyDataTo( ref m_LastImage );

                try
                {
                    if( null != m_DelegateOnPaint )
                    {
                        // With a window attached, a device context is fetched for its handle and
                        // released after the paint; otherwise the delegate receives IntPtr.Zero.
                        if( IntPtr.Zero != m_Handle )
                        {
                            IntPtr _DC = Win32Warpper.GetDC( m_Handle );
                            m_DelegateOnPaint( aFrame, _DC );
                            Win32Warpper.ReleaseDC( m_Handle, _DC );
                        }
                        else
                            m_DelegateOnPaint( aFrame, IntPtr.Zero );
                    }
                    // Each paint delegate that is set is called for the same frame, but they share
                    // one try, so an exception in one skips the ones after it.
                    if( null != m_DelegateOnPaintToSharpDX )
                        m_DelegateOnPaintToSharpDX( aFrame.GetBitmap );
                    if( null != m_DelegateOnPaintToUTLibrary )
                        m_DelegateOnPaintToUTLibrary( aFrame );
                }
                catch( Exception _Exception )
                {
                    UtLogHandler.Instance().HandleLog( LOG_TYPE.LOG_ERROR, _Exception, "Error" );
                }

                Monitor.Exit( aFrame );
            }
        }
        /// <summary>
        /// Paint event handler of window control.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event argument.</param>
        protected void HandleOnWindowControlPaint( object sender, PaintEventArgs e )
        {
            // Repaints from the copy, not from a pooled frame that may already have been refilled.
            if( null != m_LastImage )
            {
                Control _Control = sender as Control;
                if( ( null != _Control ) && ( IntPtr.Zero != _Control.Handle ) )
                {
                    if( null != m_DelegateOnPaint )
                    {
                        IntPtr _DC = Win32Warpper.GetDC( _Control.Handle );
                        m_DelegateOnPaint( m_LastImage, _DC );
                        Win32Warpper.ReleaseDC( _Control.Handle, _DC );
                    }
                }
            }
        }
        /// <summary>
        /// Funtion to show the general message.
        /// </summary>
        /// <param name="aMessage">The message to be shown.</param>
        protected void HandleOnShowMessage( string aMessage )
        {
            if( null != m_DelegateOnShowMessage )
                m_DelegateOnShowMessage( aMessage );
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Show the general status information of the class.
        /// </summary>
        private void ShowInfo()
        {
            // Nothing is counted or reported unless OnShowInfo is set.
            if( null != m_DelegateOnShowInfo )
            {
                if( null != m_FrameQueue )
                {
                    Monitor.Enter( m_FrameQueue );
                    m_ManageInfo.IdleFrame = m_FrameQueue.Count;
                    Monitor.Exit( m_FrameQueue );
                }

                if( null != m_StandbyQueue )
                {
                    Monitor.Enter( m_StandbyQueue );
                    m_ManageInfo.StandbyFrame = m_StandbyQueue.Count;
                    Monitor.Exit( m_StandbyQueue );
                }

                if( null != m_DisplayThread )
                    m_ManageInfo.DisplayFrame = m_DisplayThread.GetDisplayCount;

                // Processing is inferred as whatever is in none of the three queues, including a
                // frame the display thread is painting; example: pool 5, idle 2, standby 1,
                // display 1 gives 5 - 2 - 1 - 1 = 1.
                m_ManageInfo.ProcessingFrame = m_QueueSize - m_ManageInfo.IdleFrame - m_ManageInfo.StandbyFrame - m_ManageInfo.DisplayFrame;

                if( null != m_InfoBuilder )
                {
                    // The builder is reused, so its length is reset before each report.
                    m_InfoBuilder.Length = 0;
                    m_InfoBuilder.AppendLine( string.Format( "Idle Frame:{0}", m_ManageInfo.IdleFrame ) );
                    m_InfoBuilder.AppendLine( string.Format( "Standby Frame:{0}", m_ManageInfo.StandbyFrame ) );
                    m_InfoBuilder.AppendLine( string.Format( "Processing Frame:{0}", m_ManageInfo.ProcessingFrame ) );
                    m_InfoBuilder.AppendLine( string.Format( "Display Frame:{0}", m_ManageInfo.DisplayFrame ) );
                    m_InfoBuilder.AppendLine( string.Format( "Semaphore Count:{0}", m_ManageInfo.PreviousSemaphoreCount ) );

                    if( null != m_DelegateOnShowInfo )
                        m_DelegateOnShowInfo( m_InfoBuilder.ToString() );
                }
            }
        }
        #endregion

        #region Public Property
        /// <summary>
        /// Write-only setters; a delegate replaced at any time takes effect on the next call that
        /// reads its field.
        /// </summary>
        public DelegateOnCreateFrame OnCreateFrame { set { m_DelegateOnCreateFrame = value; } }
        public DelegateOnAddBuffer OnAddBuffer { set { m_DelegateOnAddBuffer = value; } }
        public DelegateOnProcess OnProcess { set { m_DelegateOnProcess = value; } }
        public DelegateOnPaint OnPaint { set { m_DelegateOnPaint = value; } }
        public DelegateOnPaintToSharpDX OnPaintToSharpDX { set { m_DelegateOnPaintToSharpDX = value; } }
        public DelegateOnPaintToUTLibrary OnPaintToUTLibrary { set { m_DelegateOnPaintToUTLibrary = value; } }
        /// <summary>
        /// OnShowInfo shares the message delegate type with OnShowMessage but receives the status
        /// report built by ShowInfo.
        /// </summary>
        public DelegateOnShowMessage OnShowInfo { set { m_DelegateOnShowInfo = value; } }
        public DelegateOnShowMessage OnShowMessage { set { m_DelegateOnShowMessage = value; } }

        public Control WindowControl
        {
            get { return m_WindowControl; }
            set
            {
                // The handler is detached from the old control before switching, so only the
                // current control raises repaints into this object.
                if( null != m_WindowControl )
                {
                    if( null != m_PaintEventHandler )
                        m_WindowControl.Paint -= m_PaintEventHandler;
                }

                m_WindowControl = value;

                if( null != m_WindowControl )
                {
                    if( null != m_PaintEventHandler )
                    {
                        // Removing before adding keeps the handler attached just once, even when
                        // the same control is assigned again.
                        m_WindowControl.Paint -= m_PaintEventHandler;
                        m_WindowControl.Paint += m_PaintEventHandler;
                    }
                }

                // The handle is cached here and read by HandleOnPaint on the display thread;
                // reading Control.Handle creates the window handle if it does not exist yet.
                m_Handle = ( null != m_WindowControl ) ? m_WindowControl.Handle : IntPtr.Zero;
            }
        }
        public IntPtr Handle { get { return m_Handle; } }
        /// <summary>
        /// Count recorded after the latest Release in AddBuffer, not a live reading of the
        /// semaphore.
        /// </summary>
        public int SemaphoreCount { get { return m_ManageInfo.PreviousSemaphoreCount; } }
        #endregion

        #region Private Member Variables
        /// <summary>
        /// Semaphore.
        /// </summary>
        private Semaphore m_Event;
        /// <summary>
        /// Process thread array.
        /// </summary>
        private ProcessThread[] m_ProcessThreadArray;
        /// <summary>
        /// Display thread.
        /// </summary>
        private DisplayThread m_DisplayThread;
        /// <summary>
        /// Manage info.
        /// </summary>
        private ManageInfo m_ManageInfo;
        /// <summary>
        /// Last frame.
        /// </summary>
        private UTImageFrame m_LastImage;
        /// <summary>
        /// Queue size.
        /// </summary>
        private int m_QueueSize;

        /// <summary>
        /// Queue for frame.
        /// </summary>
        private Queue<UTImageFrame> m_FrameQueue;
        /// <summary>
        /// Queue for standby.
        /// </summary>
        private Queue<UTImageFrame> m_StandbyQueue;

        /// <summary>
        /// Delegate of on create frame.
        /// </summary>
        private DelegateOnCreateFrame m_DelegateOnCreateFrame;
        /// <summary>
        /// Delegate of on add frame.
        /// </summary>
        private DelegateOnAddBuffer m_DelegateOnAddBuffer;
        /// <summary>
        /// Delegate of on process.
        /// </summary>
        private DelegateOnProcess m_DelegateOnProcess;
        /// <summary>
        /// Delegate of on paint.
        /// </summary>
        private DelegateOnPaint m_DelegateOnPaint;
        /// <summary>
        /// Delegate of on paint to SharpDX.
        /// </summary>
        private DelegateOnPaintToSharpDX m_DelegateOnPaintToSharpDX;
        /// <summary>
        /// Delegate of on paint to DRAVALIN library.
        /// </summary>
        private DelegateOnPaintToUTLibrary m_DelegateOnPaintToUTLibrary;
        /// <summary>
        /// Delegate of on show info.
        /// </summary>
        private DelegateOnShowMessage m_DelegateOnShowInfo;
        /// <summary>
        /// Delegate of on show message.
        /// </summary>
        private DelegateOnShowMessage m_DelegateOnShowMessage;

        /// <summary>
        /// String builder for showing info.
        /// </summary>
        private StringBuilder m_InfoBuilder;
        /// <summary>
        /// Paint event handler of the window control.
        /// </summary>
        private PaintEventHandler m_PaintEventHandler;
        /// <summary>
        /// Window control.
        /// </summary>
        private Control m_WindowControl;
        /// <summary>
        /// Window handler.
        /// </summary>
        private IntPtr m_Handle;

        /// <summary>
        /// Incremented by the three-argument AddBuffer and reset by Initialize.
        /// </summary>
        private int m_Count;

        /// <summary>
        /// Frame width.
        /// </summary>
        private int m_Width;
        /// <summary>
        /// Frame height.
        /// </summary>
        private int m_Height;
        /// <summary>
        /// Bits per pixel.
        /// </summary>
        private int m_BitsPerPixel;
        /// <summary>
        /// Row pitch.
        /// </summary>
        private int m_RowPitch;

        /// <summary>
        /// Default queue size.
        /// </summary>
        private readonly int DEFAULT_QUEUE_SIZE = 5;
        #endregion

        #region Public Delegate
        /// <summary>
        /// Delegate method when create frame.
        /// </summary>
        /// <param name="aWidth">Width.</param>
        /// <param name="aHeight">Height.</param>
        /// <param name="aBitsPerPixel">Bits per pixel.</param>
        /// <param name="aRowPitch">Row pitch.</param>
        /// <param name="aFrame">Frame created.</param>
        public delegate void DelegateOnCreateFrame( int aWidth, int aHeight, int aBitsPerPixel, int aRowPitch, ref UTImageFrame aFrame );
        /// <summary>
        /// Delegate method when add frame.
        /// </summary>
        /// <param name="aRawData">Pointer to raw data.</param>
        /// <param name="aDataSize">Data size.</param>
        /// <param name="aIsProcess">Flag of processing.</param>
        /// <param name="aTag">Tag.</param>
        /// <param name="aFrame">Frame will be added.</param>
        /// <returns>Return if frame will be processed.</returns>
        public delegate bool DelegateOnAddBuffer( IntPtr aRawData, ulong aDataSize, bool aIsProcess, object aTag, UTImageFrame aFrame );
        /// <summary>
        /// Delegate method when process.
        /// </summary>
        /// <param name="aFrame">Frame will be processed.</param>
        public delegate void DelegateOnProcess( UTImageFrame aFrame );
        /// <summary>
        /// Delegate method when paint
        /// </summary>
        /// <param name="aFrame">Frame will be painted.</param>
        public delegate void DelegateOnPaint( UTImageFrame aFrame, IntPtr hDC );
        /// <summary>
        /// Delegate method when paint to SharpDX.
        /// </summary>
        /// <param name="aBitmap">Frame will be painted.</param>
        public delegate void DelegateOnPaintToSharpDX( Bitmap aBitmap );
        /// <summary>
        /// Delegate method when paint to DRAVALIN library.
        /// </summary>
        /// <param name="aFrame">Frame will be painted.</param>
        public delegate void DelegateOnPaintToUTLibrary( UTImageFrame aFrame );
        /// <summary>
        /// Delegate method to show results.
        /// </summary>
        /// <param name="aMessage">Message.</param>
        public delegate void DelegateOnShowMessage( string aMessage );
        #endregion
    }
}
