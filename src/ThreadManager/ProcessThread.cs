using System;
using System.Diagnostics;
using System.Threading;

using DRAVALIN.CommonUtility;
using DRAVALIN.Diagnostics;

namespace DRAVALIN.ThreadManage
{
    /// <summary>
    /// Asynchronus thread for processing images.
    /// </summary>
    public class ProcessThread
    {
        // >>> 변수 <<<
        // Thread
        Thread                  m_Thread    = null;
        // User Trigger
        WaitHandle              m_WaitHandle        = null;
        // Thread Terminate flag.
        EventWaitHandle         m_TerminateEvent    = null;
        // Owning manager.
        ThreadManager           m_Manager           = null;
        // Flag used to terminate thread.
        private bool            m_IsTerminate       = false;
        // Callback to retrieve image buffer.
        private DelegateOnGetBuffer m_DelegateOnGetBuffer   = null;
        // Callback after has been processing image.
        private DelegateOnProcess   m_DelegateOnProcess     = null;

        // >>> 함수 <<<
        // Public method.
        // 생성자.
        public ProcessThread( ThreadManager aManager, WaitHandle aHandle )
        {
            m_DelegateOnGetBuffer   = null;
            m_DelegateOnProcess     = null;
            m_IsTerminate           = false;
            m_Manager               = aManager;
            m_WaitHandle            = aHandle;
            m_TerminateEvent        = new EventWaitHandle( false, EventResetMode.AutoReset );
            m_Thread                = new Thread( new ThreadStart( ThreadStartExec ) );
            // The worker starts here, before any callback is assigned. A trigger that arrives
            // before OnGetBuffer is set leaves the buffer null and is skipped.
            m_Thread.Start();
        }

        // 소멸자.
        ~ProcessThread()
        {
            Dispose();
        }

        // Terminate a process thread.
        public void Dispose()
        {
            // The flag is raised before the event is set. The worker, once woken, then sees it and
            // leaves the loop instead of treating the wake-up as work.
            m_IsTerminate   = true;
            if( null != m_TerminateEvent )
            {
                m_TerminateEvent.Set();
            }
            if( null != m_Thread )
            {
                // Join waits for any running callback to return. The event is disposed only
                // afterwards because the worker may still be waiting on it.
                m_Thread.Join();
            }
            m_Thread        = null;
            if( null != m_TerminateEvent )
            {
                m_TerminateEvent.Dispose();
                m_TerminateEvent    = null;
            }
            m_DelegateOnGetBuffer   = null;
            m_DelegateOnProcess     = null;
        }

        // 쓰레드 시작.
        private void ThreadStartExec()
        {
            // Processor Affinity
            SetProcessorAffinity();

            UTImageFrame        buffer  = null;
            int                 index   = 0;
            WaitHandle[]        arrHandles  = { m_WaitHandle, m_TerminateEvent };

            while( !m_IsTerminate )
            {
                // This blocks with no timeout. If both handles are signalled, WaitAny returns the
                // lowest index, 0, so the flag check below is what lets termination win over a
                // pending trigger.
                index   = WaitHandle.WaitAny( arrHandles );

                // Terminate
                if( m_IsTerminate )
                {
                    break;
                }

                // User Trigger.
                if( 0 == index )
                {
                    // Exceptions from either callback are logged and the loop keeps running. The
                    // buffer is cleared in finally, so OnGetBuffer always receives null and must
                    // assign a frame for processing to happen.
                    try
                    {
                        // Call Callback funciton to get a image buffer.
                        if( null != m_DelegateOnGetBuffer )
                            m_DelegateOnGetBuffer( ref buffer );

                        // 이미지를 사용자가 처리하도록 한다.
                        if( !m_IsTerminate && null != buffer )
                        {
                            // Call callback funciton to process image buffer.
                            if( null != m_DelegateOnProcess )
                            {
                                // 이미지 처리 쓰레드에서 해상도 관련 Thread Affinity 가
                                // 다른 쓰레드로 이동하는 것을 막기 위해 Thread Affinity 를
                                // 설정한다.
                                Thread.BeginThreadAffinity();
                                
                                // 이미지 처리 수행.
                                m_DelegateOnProcess( buffer );

                                // Thread Affinity 를 멈춘다.
                                Thread.EndThreadAffinity();
                            }
                        }
                    }
                    catch( Exception ex )
                    {
                        UtLogHandler.Instance().HandleLog( LOG_TYPE.Warning, ex, "Error" );
                    }
                    finally
                    {
                        buffer  = null;
                    }
                }
            }
            // Clearing only drops the references. The terminate event is disposed by Dispose after
            // Join.
            if( null != arrHandles )
            {
                Array.Clear( arrHandles, 0, arrHandles.Length );
                arrHandles    = null;
            }
        }


        // Public property
        /// <summary>
        /// Set a delegate callback to retrieve a image buffer.
        /// </summary>
        /// <remarks>
        /// A callback should return a image buffer reference by ref parameter.
        /// </remarks>
        public DelegateOnGetBuffer OnGetBuffer
        {
            set
            {
                // The worker reads this on every trigger without locking, so a new delegate takes
                // effect on the next trigger.
                m_DelegateOnGetBuffer   = value;
            }
        }

        /// <summary>
        /// Set a delegate callback to process a image buffer.
        /// </summary>
        /// <description>
        /// A calback should implement image processing codes.
        /// </description>
        public DelegateOnProcess OnProcess
        {
            set
            {
                // The worker reads this on every trigger without locking, so a new delegate takes
                // effect on the next trigger.
                m_DelegateOnProcess = value;
            }
        }


        // Callback Delegate functions.
        /// <summary>
        /// Delegate called when a thread has been triggered.
        /// A callback should return a shared buffer by ref parameter.
        /// </summary>
        /// <param name="aFrame">A image object returned by user.</param>
        public delegate void                    DelegateOnGetBuffer( ref UTImageFrame aFrame );

        /// <summary>
        /// Delegate called for processing image after to get image buffer.
        /// </summary>
        /// <param name="aFrame">An Image Object to be processed.</param>
        public delegate void                    DelegateOnProcess( UTImageFrame aFrame );


        // Thread Affinity 를 설정한다.
        // Thread Affinity 는 쓰레드의 생성은 특정 프로세서에서 쓰레드가
        // 생성되었다해도 쓰레드의 스케줄링은 다른 프로세서에서 수행될 수
        // 있기 때문에 스케줄링이 생성된 프로세서에서만 수행될 수 있도록
        // 설정한다. 
        private void SetProcessorAffinity()
        {
            // 프로세서 1개 이하에서는 하지 않는다.
            if( 1 < Environment.ProcessorCount )
            {
                uint                    threadId    = Win32Warpper.GetCurrentThreadId();
                IntPtr                  afnValue    = IntPtr.Zero;

                // The mask has one bit per processor, so 4 processors give 0x0F (bits 0 to 3).
                // Counts not listed leave the mask zero and the affinity unchanged.
                switch( Environment.ProcessorCount )
                {
                    case 2:
                        afnValue    = (IntPtr)0x00000003;
                        break;
                    case 4:
                        afnValue    = (IntPtr)0x0000000F;
                        break;
                    case 8:
                        afnValue    = (IntPtr)0x000000FF;
                            break;
                    case 16:
                        afnValue    = (IntPtr)0x0000FFFF;
                        break;
                }

                // The OS thread id is matched against the process thread list because a managed
                // Thread exposes no ProcessorAffinity.
                foreach( System.Diagnostics.ProcessThread thread in Process.GetCurrentProcess().Threads )
                {
                    if( ( null != thread ) && ( threadId == thread.Id ) )
                    {
                        if( IntPtr.Zero != afnValue )
                            thread.ProcessorAffinity    = afnValue;
                        break;
                    }
                }
            }
        }
    }
}
