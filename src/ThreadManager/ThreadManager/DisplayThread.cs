/*
 * Runs one background thread that paints frames handed over by process threads and then gives each
 * frame back to its ThreadManager. AddFrame enqueues a frame under the queue's lock and sets an
 * auto-reset event. The thread waits on that event, dequeues one frame per pass, passes it to the
 * OnPaint delegate and calls RollBack on the manager. The thread starts in the constructor, so
 * frames that arrive before OnPaint is set are rolled back unpainted. Dispose stops and joins the
 * thread before freeing anything.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using DRAVALIN.Diagnostics;

namespace DRAVALIN.ThreadManage
{
    /// <summary>
    /// Class for Display Thread.
    /// </summary>
    internal class DisplayThread
    {
        #region Constructors and Destructor
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="aManager">ThreadManager.</param>
        public DisplayThread( ThreadManager aManager )
        {
            m_IsTerminate = false;
            m_DelegateOnPaint = null;

            m_Manager = aManager;

            m_FrameQueue = new Queue<UTImageFrame>();

            // Auto-reset: each successful wait consumes the signal, so several Set calls made
            // before the thread wakes count as one, and the loop re-signals while frames remain.
            m_WaitHandle = new EventWaitHandle( false, EventResetMode.AutoReset );

            // The thread starts immediately, so every field it reads must already be assigned
            // above this line.
            m_Thread = new Thread( ThreadStartExec );
            m_Thread.Start();
        }
        /// <summary>
        /// Destructor.
        /// </summary>
        ~DisplayThread()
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
            // The flag must be set before the event, so the woken thread sees it and leaves its
            // loop instead of dequeuing.
            m_IsTerminate = true;

            if( null != m_WaitHandle )
                m_WaitHandle.Set();

            // Join waits for any current paint and rollback to finish, so the queue and handle
            // below are not released while the thread still uses them.
            if( null != m_Thread )
                m_Thread.Join();
            m_Thread = null;

            if( null != m_FrameQueue )
            {
                m_FrameQueue.Clear();
                m_FrameQueue = null;
            }

            if( m_WaitHandle != null )
            {
                m_WaitHandle.Dispose();
                m_WaitHandle = null;
            }

            m_DelegateOnPaint = null;
        }
        /// <summary>
        /// Add frame into display queue.
        /// </summary>
        /// <param name="aFrame">Frame to be displayed.</param>
        public void AddFrame( UTImageFrame aFrame )
        {
            // Null frames are dropped, and after Dispose the queue is null so every frame is
            // ignored.
            if( ( null != m_FrameQueue )
                && ( null != aFrame ) )
            {
                Monitor.Enter( m_FrameQueue );
                m_FrameQueue.Enqueue( aFrame );
                Monitor.Exit( m_FrameQueue );

                // Signalled outside the lock; the waiting thread takes the lock itself before
                // dequeuing.
                m_WaitHandle.Set();
            }
        }
        /// <summary>
        /// Thread start method.
        /// </summary>
        private void ThreadStartExec()
        {
            UTImageFrame _Frame = null;

            while( !m_IsTerminate )
            {
                // WaitOne has no timeout and blocks until AddFrame, the re-signal below or Dispose
                // sets the event.
                if( m_WaitHandle.WaitOne() )
                {
                    // The flag is checked again after waking, since Dispose wakes the thread only
                    // to stop it.
                    if( !m_IsTerminate && ( null != m_FrameQueue ) )
                    {
                        _Frame = null;
                        try
                        {
                            Monitor.Enter( m_FrameQueue );
                            try
                            {
                                // Dequeue throws on an empty queue; the finally releases the lock,
                                // the outer catch logs the error and _Frame stays null, so nothing
                                // is rolled back.
                                _Frame = m_FrameQueue.Dequeue();
                            }
                            finally
                            {
                                Monitor.Exit( m_FrameQueue );
                            }
                            if( ( null != _Frame ) && ( null != m_DelegateOnPaint ) )
                            {
                                m_DelegateOnPaint( _Frame );
                            }
                        }
                        catch( Exception _Exception )
                        {
                            UtLogHandler.Instance().HandleLog( LOG_TYPE.LOG_ERROR, _Exception, "Error" );
                        }

                        // Runs after the paint attempt whether or not it threw, returning the
                        // frame to the manager's idle queue for reuse.
                        if( ( null != m_Manager ) && ( null != _Frame ) )
                            m_Manager.RollBack( _Frame );

                        Monitor.Enter( m_FrameQueue );
                        // Example: three frames added while one was painting leave the event
                        // holding one signal; re-setting here while Count is above zero drains all
                        // three, one per pass.
                        if( 0 < m_FrameQueue.Count )
                            m_WaitHandle.Set();

                        Monitor.Exit( m_FrameQueue );
                    }
                }
            }

            _Frame = null;
        }
        #endregion

        #region Public Property
        public DelegateOnPaint OnPaint { set { m_DelegateOnPaint = value; } }

        /// <summary>
        /// Snapshot of frames waiting to be painted, read under the queue lock; ShowInfo reads it
        /// as DisplayFrame, and it is zero after Dispose.
        /// </summary>
        public int GetDisplayCount
        {
            get
            {
                int _Count = 0;

                if( null != m_FrameQueue )
                {
                    Monitor.Enter( m_FrameQueue );
                    _Count = m_FrameQueue.Count;
                    Monitor.Exit( m_FrameQueue );
                }

                return _Count;
            }
        }
        #endregion

        #region Private Member Variables
        /// <summary>
        /// Thread.
        /// </summary>
        private Thread m_Thread;
        /// <summary>
        /// Wait handle.
        /// </summary>
        private EventWaitHandle m_WaitHandle;

        /// <summary>
        /// Thread manager.
        /// </summary>
        private ThreadManager m_Manager;

        /// <summary>
        /// Flag to determine if terminate.
        /// </summary>
        private bool m_IsTerminate;

        /// <summary>
        /// Queue for frame.
        /// </summary>
        private Queue<UTImageFrame> m_FrameQueue;

        /// <summary>
        /// Delegate of on paint.
        /// </summary>
        private DelegateOnPaint m_DelegateOnPaint;
        #endregion

        #region Public Delegate
        /// <summary>
        /// Delegate method when paint.
        /// </summary>
        /// <param name="aFrame">Frame will be painted.</param>
        public delegate void DelegateOnPaint( UTImageFrame aFrame );
        #endregion
    }
}
