using System;

namespace DRAVALIN.Diagnostics
{
    /// <summary>
    /// Type of a log.
    /// </summary>
    public enum LOG_TYPE
    {
        Warning,
        LOG_ERROR
    }

    /// <summary>
    /// Shared log handler: writes each log as one line to standard error.
    /// </summary>
    public class UtLogHandler
    {
        private static readonly UtLogHandler m_Instance = new UtLogHandler();

        public static UtLogHandler Instance()
        {
            return m_Instance;
        }

        public void HandleLog( LOG_TYPE aType, Exception aException, string aMessage )
        {
            Console.Error.WriteLine( "[{0}] {1}: {2}", aType, aMessage,
                ( null != aException ) ? aException.ToString().Replace( Environment.NewLine, " | " ) : "" );
        }
    }
}
