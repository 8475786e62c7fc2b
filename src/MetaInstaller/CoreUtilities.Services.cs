namespace Obrotro.MetaInstaller
{
    using System;
    using System.Management;
    using System.ServiceProcess;
    using Microsoft.Practices.Unity;
    using Obrotro.MetaInstaller.Components;

    public static partial class CoreUtilities
    {
        private const string BrokerAgentServiceName = "BrokerAgent";
        private static readonly TimeSpan ServiceStopTimeout = TimeSpan.FromMinutes(2);
        private static readonly TimeSpan ServiceStartTimeout = TimeSpan.FromMinutes(1);

        /// <summary>
        /// Gets the VDA services that must be stopped before the VDA is upgraded.
        /// </summary>
        public static string[] VdaServicesToStop
        {
            get { return new[] { BrokerAgentServiceName, TelemetryServiceComponent.ServiceName }; }
        }

        /// <summary>
        /// Gets the service manager of this machine: the one in <see cref="InstallationEnvironment.Container"/>, if any.
        /// </summary>
        private static ServiceManager Services
        {
            get { return InstallationEnvironment.Container == null ? new ServiceManager() : InstallationEnvironment.Container.Resolve<ServiceManager>(); }
        }

        public static bool DoesServiceExist(string serviceName)
        {
            if (string.IsNullOrEmpty(serviceName))
            {
                return false;
            }

            try
            {
                return Services.Exists(serviceName);
            }
            catch (Exception ex)
            {
                Log.TraceMsg("Cannot list the services: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the service runs; a service that is starting is waited for up to
        /// <paramref name="timeoutSeconds"/>.
        /// </summary>
        public static bool IsServiceRunning(string serviceName, int timeoutSeconds)
        {
            try
            {
                var status = Services.Status(serviceName);
                if (status == ServiceControllerStatus.StartPending || status == ServiceControllerStatus.ContinuePending)
                {
                    using (var service = new ServiceController(serviceName))
                    {
                        try
                        {
                            service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(Math.Max(0, timeoutSeconds)));
                        }
                        catch (System.ServiceProcess.TimeoutException)
                        {
                            Log.TraceMsg("Service {0} did not start within {1} s.", serviceName, timeoutSeconds);
                        }

                        service.Refresh();
                        status = service.Status;
                    }
                }

                return status == ServiceControllerStatus.Running;
            }
            catch (Exception ex)
            {
                Log.TraceMsg("Cannot read the state of service {0}: {1}", serviceName, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Starts the service and waits until it runs. Throws when it cannot be started.
        /// </summary>
        public static void StartService(string serviceName)
        {
            using (var service = new ServiceController(serviceName))
            {
                if (service.Status == ServiceControllerStatus.Running)
                {
                    return;
                }

                Log.TraceMsg("Starting service {0}.", serviceName);
                if (service.Status != ServiceControllerStatus.StartPending)
                {
                    service.Start();
                }

                service.WaitForStatus(ServiceControllerStatus.Running, ServiceStartTimeout);
            }
        }

        /// <summary>
        /// Stops the services that exist and run.
        /// </summary>
        /// <param name="waitForStop">true to wait until each one has stopped.</param>
        /// <returns>The name of the first service that could not be stopped, or null.</returns>
        public static string StopServices(string[] services, bool waitForStop)
        {
            foreach (var serviceName in services ?? new string[0])
            {
                if (!DoesServiceExist(serviceName))
                {
                    continue;
                }

                try
                {
                    using (var service = new ServiceController(serviceName))
                    {
                        if (service.Status == ServiceControllerStatus.Stopped)
                        {
                            continue;
                        }

                        Log.TraceMsg("Stopping service {0}.", serviceName);
                        if (service.Status != ServiceControllerStatus.StopPending)
                        {
                            service.Stop();
                        }

                        if (waitForStop)
                        {
                            service.WaitForStatus(ServiceControllerStatus.Stopped, ServiceStopTimeout);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.TraceErr("Service {0} could not be stopped: {1}", serviceName, ex.Message);
                    return serviceName;
                }
            }

            return null;
        }

        /// <summary>
        /// Sets how a service starts (through WMI).
        /// </summary>
        /// <returns>true when the start type was changed; false when it already was the one asked for or could not be changed.</returns>
        public static bool ChangeServiceStartType(string serviceName, ServiceStartMode startMode)
        {
            try
            {
                using (var service = new ServiceController(serviceName))
                {
                    if (GetStartType(service) == startMode)
                    {
                        return false;
                    }
                }

                using (var wmiService = new ManagementObject("Win32_Service.Name='" + serviceName.Replace("'", "\\'") + "'"))
                {
                    var mode = startMode.ToString();
                    var result = Convert.ToInt32(wmiService.InvokeMethod("ChangeStartMode", new object[] { mode }), System.Globalization.CultureInfo.InvariantCulture);
                    if (result != 0)
                    {
                        Log.TraceErr("Changing the start type of {0} to {1} failed with {2}.", serviceName, mode, result);
                        return false;
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.TraceErr("Cannot change the start type of {0}: {1}", serviceName, ex.Message);
                return false;
            }
        }

        // Kept apart: the service manager's start type is not available on every runtime (the call fails when compiled).
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static ServiceStartMode GetStartType(ServiceController service)
        {
            return service.StartType;
        }
    }
}
