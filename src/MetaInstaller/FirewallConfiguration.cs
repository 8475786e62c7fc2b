/*
 * Reports whether Windows Firewall is on for the active network profiles and whether its service
 * is running. The constructor creates the firewall policy COM object by ProgID when it is
 * registered and keeps it for IsFirewallEnabled, which reads it late-bound through GetProperty;
 * Dispose releases it. Each property catches its own failures and returns false, so a missing
 * policy, a failed call or a disposed object all read as disabled.
 */
namespace Obrotro.MetaInstaller
{
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.ServiceProcess;
    using Microsoft.Practices.Unity;

    /// <summary>
    /// The state of Windows Firewall on this machine, read through the firewall's COM API (HNetCfg.FwPolicy2)
    /// and the service manager. Where they are not available the firewall counts as disabled.
    /// </summary>
    public class FirewallConfiguration : IDisposable
    {
        private const string FirewallPolicyProgId = "HNetCfg.FwPolicy2";
        private const string FirewallServiceName = "MpsSvc";

        private object _policy;
        private bool _disposed;

        public FirewallConfiguration()
        {
            try
            {
                // With false, an unregistered ProgID returns null instead of throwing, which
                // leaves _policy null.
                var policyType = Type.GetTypeFromProgID(FirewallPolicyProgId, false);
                if (policyType != null)
                {
                    this._policy = Activator.CreateInstance(policyType);
                }
            }
            catch (Exception ex)
            {
                Log.TraceMsg("Windows Firewall policy is not available: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the firewall is on for any of the network profiles that are active.
        /// </summary>
        public bool IsFirewallEnabled
        {
            get
            {
                if (this._policy == null)
                {
                    return false;
                }

                try
                {
                    // CurrentProfileTypes is a bit mask of the active profiles; a value of 6, for
                    // example, means private and public, so only profiles 2 and 4 are checked
                    // below.
                    var currentProfiles = Convert.ToInt32(this.GetProperty("CurrentProfileTypes"), System.Globalization.CultureInfo.InvariantCulture);

                    // NET_FW_PROFILE2_DOMAIN = 1, NET_FW_PROFILE2_PRIVATE = 2, NET_FW_PROFILE2_PUBLIC = 4
                    foreach (var profile in new[] { 1, 2, 4 })
                    {
                        // FirewallEnabled is an indexed property read with the profile as its
                        // argument; the first active profile with the firewall on gives true.
                        if ((currentProfiles & profile) != 0 && (bool)this.GetProperty("FirewallEnabled", profile))
                        {
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.TraceMsg("Cannot read the Windows Firewall state: {0}", ex.Message);
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the Windows Firewall service is running.
        /// </summary>
        public bool IsFirewallServiceRunning
        {
            get
            {
                try
                {
                    // Takes the container's ServiceManager when the environment has a container,
                    // else a new one; any exception reads as not running.
                    var services = InstallationEnvironment.Container == null ? new ServiceManager() : InstallationEnvironment.Container.Resolve<ServiceManager>();
                    return services.Status(FirewallServiceName) == ServiceControllerStatus.Running;
                }
                catch (Exception ex)
                {
                    Log.TraceMsg("Cannot read the Windows Firewall service: {0}", ex.Message);
                    return false;
                }
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (this._disposed)
            {
                return;
            }

            // Only a real COM object is released. The flag makes repeated calls do nothing, and
            // after disposal IsFirewallEnabled sees a null policy and returns false.
            if (this._policy != null && Marshal.IsComObject(this._policy))
            {
                Marshal.ReleaseComObject(this._policy);
            }

            this._policy = null;
            this._disposed = true;
        }

        private object GetProperty(string name, params object[] args)
        {
            // Late-bound read on the COM object with args used as the property's index; _policy
            // must be non-null here.
            return this._policy.GetType().InvokeMember(name, BindingFlags.GetProperty, null, this._policy, args);
        }
    }
}
