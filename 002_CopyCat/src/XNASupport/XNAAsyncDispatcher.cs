/*
 * Calls FrameworkDispatcher.Update on each tick of a DispatcherTimer, so XNA framework components
 * get updated outside an XNA game loop. The tick interval is fixed in the constructor. The timer
 * runs only between the application service's StartService and StopService calls.
 */
using System;
using Microsoft.Xna.Framework;
using System.Windows;
using System.Windows.Threading;



namespace XNASupport
{
    public class XNAAsyncDispatcher : IApplicationService
    {
        private DispatcherTimer frameworkDispatcherTimer;

        public XNAAsyncDispatcher(TimeSpan dispatchInterval)
        {
            this.frameworkDispatcherTimer = new DispatcherTimer();
            this.frameworkDispatcherTimer.Tick += this.frameworkDispatcherTimer_Tick;
            this.frameworkDispatcherTimer.Interval = dispatchInterval;
        }

        void IApplicationService.StartService(ApplicationServiceContext context)
        {
            this.frameworkDispatcherTimer.Start();
        }

        void IApplicationService.StopService()
        {
            this.frameworkDispatcherTimer.Stop();
        }

        private void frameworkDispatcherTimer_Tick(object sender, EventArgs e)
        {
            FrameworkDispatcher.Update();
        }

    }
}
