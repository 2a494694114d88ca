namespace DRAVALIN.ThreadManage
{
    /// <summary>
    /// Structure for manage information.
    /// </summary>
    public struct ManageInfo
    {
        /// <summary>
        /// Idle frame.
        /// </summary>
        public int IdleFrame;
        /// <summary>
        /// Standby frame.
        /// </summary>
        public int StandbyFrame;
        /// <summary>
        /// Processing frame.
        /// </summary>
        public int ProcessingFrame;
        /// <summary>
        /// Display frame.
        /// </summary>
        public int DisplayFrame;
        /// <summary>
        /// Semaphore count.
        /// </summary>
        public int PreviousSemaphoreCount;
    }
}
