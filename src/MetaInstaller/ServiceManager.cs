namespace Obrotro.MetaInstaller
{
    using System;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.ServiceProcess;

    /// <summary>
    /// The Windows service manager, as the engine's checks ask it for a service's state. The engine resolves it from
    /// <see cref="InstallationEnvironment.Container"/>, where a machine without a service manager can put its own.
    /// </summary>
    public class ServiceManager
    {
        public virtual bool Exists(string serviceName)
        {
            return ServiceController.GetServices().Any(service =>
            {
                using (service)
                {
                    return string.Equals(service.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase);
                }
            });
        }

        public virtual ServiceControllerStatus Status(string serviceName)
        {
            using (var service = new ServiceController(serviceName))
            {
                return service.Status;
            }
        }

        // Kept apart: the service manager's start type is not available on every runtime (the call fails when compiled).
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual ServiceStartMode StartType(string serviceName)
        {
            using (var service = new ServiceController(serviceName))
            {
                return service.StartType;
            }
        }
    }
}
