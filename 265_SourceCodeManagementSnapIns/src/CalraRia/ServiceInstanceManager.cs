/*
 * Controls one Windows service on a named machine through a ServiceController set up in the
 * constructor. Stop only asks to stop when the service accepts it, Start always asks, and Status
 * refreshes the controller before each read.
 */
namespace SourceCode.Management.SnapIns.CalraRia
{
    using System.ServiceProcess;

    public class ServiceInstanceManager
    {
        private ServiceController _controller;

        public ServiceInstanceManager(string machineName, string serviceName)
        {
            _controller = new ServiceController();
            _controller.MachineName = machineName;
            _controller.ServiceName = serviceName;
        }

        #region Interfaces

        public void Stop()
        {
            // When the service cannot be stopped, the call returns silently.
            if (_controller.CanStop)
                _controller.Stop();
        }

        public void Start()
        {
            // Errors thrown by ServiceController, such as a service that cannot be started, reach
            // the caller.
            _controller.Start();
        }

        #endregion

        #region Properties

        public ServiceControllerStatus Status
        {
            get
            {
                // Refreshes the controller, then reads its status.
                _controller.Refresh();
                return _controller.Status;
            }
        }

        #endregion
    }
}
