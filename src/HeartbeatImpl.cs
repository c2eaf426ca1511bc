using System.Threading;
using Logger;

namespace Heartbeat
{
    /// <summary>
    /// The heartbeat loop that each service runs on its worker thread.
    /// </summary>
    public class HeartbeatImpl
    {
        #region Member Variables
        private const int HeartbeatIntervalMilliseconds = 30000;
        private readonly ManualResetEvent shutDownEvent = new ManualResetEvent(false);
        #endregion

        #region Methods
        public void Start()
        {
            // Logs a heartbeat at once, then once every interval until ShutDown is called
            // or the thread is aborted.
            do
            {
                Log.LogInfo("Heartbeat");
            }
            while (!shutDownEvent.WaitOne(HeartbeatIntervalMilliseconds));
        }

        public void ShutDown()
        {
            shutDownEvent.Set();
        }
        #endregion
    }
}
