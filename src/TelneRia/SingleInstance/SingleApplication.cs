using System.Threading;

namespace SingleInstance
{
    /// <summary>
    /// Single application instance class. If a process is already running do not start a new one
    /// </summary>
    public class SingleApplication
    {
        /// <summary>
        /// Held in a static field so the mutex, and with it the single-instance claim, lives as
        /// long as the process.
        /// </summary>
        private static Mutex mutex;
        /// <summary>
        /// Run only one instance
        /// </summary>
        public static bool Run()
        {
            if (IsAlreadyRunning())
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// cheks if process already running
        /// </summary>
        private static bool IsAlreadyRunning()
        {
            bool createdNew;
            // The first process to create this named mutex owns it; any later process gets
            // createdNew false.
            mutex = new Mutex(true, "GlobalTelneRia", out createdNew);
            return !createdNew;
        }
    }
}
