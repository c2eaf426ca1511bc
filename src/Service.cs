/*
 * Hosts two Windows services in one process and logs any exception that is not handled.
 * ALSAVANHeartbeatService creates a HeartbeatImpl in OnStart, runs its Start method on a separate
 * thread, and in OnStop aborts that thread before calling ShutDown. Main sets up the exception
 * logging before handing both services to the service runtime.
 */
using System.ServiceProcess;
using System;
using Logger;
using Heartbeat;
using System.Threading;
using System.ComponentModel;
using System.Configuration.Install;

namespace WindowsService
{
    public class ALSAVANHeartbeatService : ServiceBase
    {
        #region Member Variables
        /// <summary>
        /// Created and started in OnStart, then aborted in OnStop.
        /// </summary>
        private Thread workerThread;
        /// <summary>
        /// A new instance is made on every start, and ShutDown is called on it only after the
        /// worker thread has been aborted.
        /// </summary>
        private HeartbeatImpl heartbeatImpl;
        private System.ComponentModel.IContainer components = null;
        #endregion

        #region Constructor 
        public ALSAVANHeartbeatService()
        {
            InitializeComponent();
        }
        #endregion

        #region Service Event Handlers
        protected override void OnShutdown()
        {
            // Called when Windows is shutting down
            Log.LogInfo("Shutdown has been called");

            base.OnShutdown();
        }
        protected override void OnStart(string[] args)
        {
            // Any failure during startup is logged and rethrown, so the service does not start.
            try
            {
                Log.LogInfo("Initialising Heartbeat Service...");

                heartbeatImpl = new HeartbeatImpl();

                // Start thread
                workerThread = new Thread(new ThreadStart(heartbeatImpl.Start));
                // OnStart returns without waiting for heartbeatImpl.Start to finish.
                workerThread.Start();

                Log.LogInfo("Heartbeat Service is now running...");
            }
            catch (Exception ex)
            {
                Log.LogInfo($"Error in service:{ex.ToString()}");
                throw;
            }
        }
        /// <summary>
        /// The thread is aborted first, and ShutDown runs after that.
        /// </summary>
        protected override void OnStop()
        {
            // Stop the thread
            workerThread.Abort();

            Log.LogInfo("Commencing shutdown procedure...");

            // Shutdown the service
            heartbeatImpl.ShutDown();

            Log.LogInfo("Heartbeat service is now stopped");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Setting CanShutdown to true is what makes the runtime call OnShutdown when Windows shuts
        /// down.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = "ALSAVANHeartbeatService";
            this.CanShutdown = true;
        }
        #endregion
    }

    internal static class Service
    {
        private static void Main()
        {
            // The handler is subscribed before any service runs, so exceptions from any thread,
            // including the heartbeat worker, get logged.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
            { 
                new ALSAVANHeartbeatService(),
                new AWSHeartbeatService()
            };
            // Run blocks while both services are hosted in this process.
            ServiceBase.Run(ServicesToRun);
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var exceptionObject = e.ExceptionObject.ToString();
            Log.LogInfo("Unhandled Exception: IsTerminating=" + e.IsTerminating + ", " + exceptionObject);

            // After logging, a terminating exception ends the process with exit code 0.
            if (e.IsTerminating)
            {
                System.Environment.Exit(0);
            }
        }
    }
}
