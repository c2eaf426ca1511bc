namespace WindowsService
{
    using System;
    using System.ComponentModel;
    using System.Threading;
    using System.ServiceProcess;

    using log4net;

    using Heartbeat;

    public class AWSHeartbeatService : System.ServiceProcess.ServiceBase
    {
        private System.Threading.Thread workerThread;

        private Heartbeat.HeartbeatImpl heartbeatImpl;

        private System.ComponentModel.IContainer components = null;

        public AWSHeartbeatService()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only logs here; OnStop's cleanup is not invoked from this method.
        /// </summary>
        protected override void OnShutdown()
        {
            Logger.Log.LogInfo("Shutdown has been called");
            base.OnShutdown();
        }

        protected override void OnStart(string[] args)
        {
            // Failures are logged and then rethrown, so the service does not report as started
            // when the worker never began.
            try
            {
                Logger.Log.LogInfo("Initialising Heartbeat Service...");

                heartbeatImpl = new HeartbeatImpl();
                // HeartbeatImpl.Start runs on its own thread so OnStart returns without blocking
                // the service control call.
                workerThread = new Thread(heartbeatImpl.Start);

                // Start thread and begin running the heartbeat.
                workerThread.Start();
                Logger.Log.LogInfo("Heartbeat Service is now running...");
            }
            catch (Exception ex)
            {
                Logger.Log.LogInfo("Error in service:" + ex.ToString());
                throw;
            }
        }

        protected override void OnStop()
        {
            // The worker is aborted before ShutDown is called, so ShutDown runs after the abort
            // request rather than alongside a worker still running normally.
            workerThread.Abort();
            Logger.Log.LogInfo("Commencing shutdown procedure...");
            heartbeatImpl.ShutDown();

            Logger.Log.LogInfo("Heartbeat service is now stopped");
        }

        /// <summary>
        /// The method is overridden to clean up the component list.
        /// </summary>
        /// <param name="disposing">
        /// If disposing equals true, the method releases all resources held by any managed objects
        /// that this Component references. This method is invoked only by the user's code.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ServiceName = "AWSHeartbeatService";
            this.CanShutdown = true;
        }

    }
}
