namespace Obrotro.MetaInstaller
{
    using System;
    using System.Collections.Generic;
    using System.DirectoryServices;
    using System.DirectoryServices.ActiveDirectory;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Xml.Linq;
    using Obrotro.MetaInstaller.UI.Resources;

    public static partial class CoreUtilities
    {
        /// <summary>
        /// Tests that a controller answers at an address and port.
        /// </summary>
        /// <param name="address">Host name, FQDN or IP address.</param>
        /// <param name="port">TCP port; 0 or less means the default port 80.</param>
        /// <param name="errorMessage">Empty on success, else the reason for the user.</param>
        /// <param name="isIpAddress">true when <paramref name="address"/> is an IP address (no name lookup is needed).</param>
        public delegate TestAddressResult TestAddressDelegate(string address, int port, out string errorMessage, bool isIpAddress);

        /// <summary>
        /// Default is the first member and so the value 0; an unset result therefore means
        /// untested, which TestValidateAddress relies on.
        /// </summary>
        public enum TestAddressResult
        {
            /// <summary>Not tested yet.</summary>
            Default,

            Success,

            /// <summary>
            /// An alias with the same value, so comparisons with either name are equal.
            /// </summary>
            Successful = Success,

            /// <summary>The address cannot be resolved or nothing answers at it.</summary>
            AddressFailure,

            /// <summary>The test itself failed.</summary>
            InternalError
        }

        private const int DefaultControllerPort = 80;
        /// <summary>
        /// Bounds only the TCP connect; the DNS lookup before it is not covered.
        /// </summary>
        private const int ConnectTimeoutSeconds = 10;

        /// <summary>
        /// Gets this machine's fully qualified domain name.
        /// </summary>
        public static string GetFqdnForLocalhost()
        {
            try
            {
                var properties = IPGlobalProperties.GetIPGlobalProperties();
                var hostName = properties.HostName;
                var domainName = properties.DomainName;
                // A domain of "(none)" is treated like no domain.
                if (!string.IsNullOrEmpty(domainName) && domainName != "(none)")
                {
                    // Avoids doubling the suffix: host "pc1" with domain "corp.local" gives
                    // "pc1.corp.local", and host "pc1.corp.local" is kept as it is. The comparison
                    // ignores case.
                    return hostName.EndsWith("." + domainName, StringComparison.OrdinalIgnoreCase)
                        ? hostName
                        : hostName + "." + domainName;
                }

                return Dns.GetHostEntry(hostName).HostName;
            }
            catch (Exception ex)
            {
                Log.TraceMsg("Cannot read this machine's FQDN: {0}", ex.Message);
                // Any failure falls back to the NetBIOS name; this method never throws.
                return Environment.MachineName;
            }
        }

        /// <summary>
        /// Tests a controller's service port (the port its VDAs and consoles use, 80 by default) by connecting to it.
        /// </summary>
        public static TestAddressResult TestAddressWcf(string address, int port, out string errorMessage, bool isIpAddress)
        {
            return TestConnectHost(address, port, out errorMessage, isIpAddress);
        }

        /// <summary>
        /// Connects to a host and port (TCP, with a timeout).
        /// </summary>
        public static TestAddressResult TestConnectHost(string address, int port, out string errorMessage, bool isIpAddress)
        {
            errorMessage = string.Empty;
            if (string.IsNullOrWhiteSpace(address))
            {
                errorMessage = string.Format(CultureInfo.CurrentCulture, Properties.Resources.TestAddressErrorAddressEmpty, address);
                return TestAddressResult.AddressFailure;
            }

            var host = address.Trim();
            // 0 or a negative port means 80; above 65535 is rejected.
            if (port <= 0)
            {
                port = DefaultControllerPort;
            }

            if (port > IPEndPoint.MaxPort)
            {
                errorMessage = PageStrings.ControllerPage_InvalidEntry;
                return TestAddressResult.AddressFailure;
            }

            try
            {
                IPAddress[] addresses;
                IPAddress ipAddress;
                // If the caller says IP but the text does not parse as one, it falls back to a DNS
                // lookup.
                if (isIpAddress && IPAddress.TryParse(host, out ipAddress))
                {
                    addresses = new[] { ipAddress };
                }
                else
                {
                    addresses = Dns.GetHostAddresses(host);
                }

                if (addresses.Length == 0)
                {
                    errorMessage = PageStrings.ControllerPage_InvalidEntry;
                    return TestAddressResult.AddressFailure;
                }

                // Prefers IPv4, otherwise takes the first address. Only this one address is tried.
                var target = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses[0];
                // The socket family follows the target, so an IPv6-only host can be reached.
                using (var client = new TcpClient(target.AddressFamily))
                {
                    var connect = client.ConnectAsync(target, port);
                    // Wait returns false on timeout. If the connect faults in time, it throws
                    // AggregateException, which the first catch handles.
                    if (!connect.Wait(TimeSpan.FromSeconds(ConnectTimeoutSeconds)))
                    {
                        // Observes the fault of the abandoned connect so it does not surface later
                        // as an unobserved task exception.
                        connect.ContinueWith(t => t.Exception, System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
                        Log.TraceMsg("No answer from {0}:{1} within {2} s.", host, port, ConnectTimeoutSeconds);
                        errorMessage = PageStrings.AddressEntry_Test_Failed;
                        return TestAddressResult.AddressFailure;
                    }
                }

                Log.TraceMsg("{0}:{1} answers.", host, port);
                return TestAddressResult.Success;
            }
            catch (Exception ex) when (ex is SocketException || ex is AggregateException)
            {
                // Unwraps the AggregateException from Wait so that a SocketException inside is
                // still recognised.
                var reason = ex is AggregateException ? ex.GetBaseException() : ex;
                Log.TraceMsg("Cannot connect to {0}:{1}: {2}", host, port, reason.Message);
                // An unknown host reports an invalid entry; any other socket error reports a
                // failed test.
                errorMessage = reason is SocketException && ((SocketException)reason).SocketErrorCode == SocketError.HostNotFound
                    ? PageStrings.ControllerPage_InvalidEntry
                    : PageStrings.AddressEntry_Test_Failed;
                return TestAddressResult.AddressFailure;
            }
            catch (Exception ex)
            {
                // Anything else is an InternalError and is logged as an error, not a trace.
                Log.TraceErr("Testing {0}:{1} failed: {2}", host, port, ex);
                errorMessage = PageStrings.AddressEntry_Test_Failed;
                return TestAddressResult.InternalError;
            }
        }

        /// <summary>
        /// Tests an address with the given test, unless <paramref name="results"/> already holds its result.
        /// </summary>
        /// <returns>true when the address answered.</returns>
        public static bool TestValidateAddress(string address, int port, out string errorMessage, TestAddressDelegate testFunction, TestAddressResult results, bool isStandardIp)
        {
            if (string.IsNullOrWhiteSpace(address))
            {
                errorMessage = string.Format(CultureInfo.CurrentCulture, Properties.Resources.TestAddressErrorAddressEmpty, address);
                return false;
            }

            // Default runs the test, using TestConnectHost when none is given. Any other value is
            // reused as a final result with a generic message, so a reused InternalError reads as
            // a failed test.
            if (results == TestAddressResult.Default)
            {
                results = (testFunction ?? TestConnectHost)(address.Trim(), port, out errorMessage, isStandardIp);
            }
            else
            {
                errorMessage = results == TestAddressResult.Success ? string.Empty : PageStrings.AddressEntry_Test_Failed;
            }

            return results == TestAddressResult.Success;
        }

        /// <summary>
        /// Checks the form of a controller address ("host", "host:port" or a URL) and that its host name resolves;
        /// with <paramref name="testConnection"/> also connects to it.
        /// </summary>
        /// <param name="controller">The host part of the address.</param>
        /// <returns>
        /// true when <paramref name="result"/> is final (the address is invalid, or it was tested);
        /// false when the address is valid and untested (the caller tests the controller itself).
        /// </returns>
        public static bool ValidateAddress(string address, out string errorMessage, out string controller, out TestAddressResult result, bool testConnection)
        {
            controller = string.Empty;
            errorMessage = string.Empty;
            // Starts as AddressFailure, so every early return reports failure.
            result = TestAddressResult.AddressFailure;

            if (string.IsNullOrWhiteSpace(address))
            {
                errorMessage = string.Format(CultureInfo.CurrentCulture, Properties.Resources.TestAddressErrorAddressEmpty, address);
                return true;
            }

            string host;
            int port;
            // The port is used only when testConnection is set.
            if (!TrySplitAddress(address.Trim(), out host, out port))
            {
                errorMessage = PageStrings.ControllerPage_InvalidEntry;
                return true;
            }

            IPAddress ipAddress;
            // IP literals skip DNS; a name must resolve to at least one address.
            var isIpAddress = IPAddress.TryParse(host, out ipAddress);
            if (!isIpAddress)
            {
                try
                {
                    if (Dns.GetHostAddresses(host).Length == 0)
                    {
                        errorMessage = PageStrings.ControllerPage_InvalidEntry;
                        return true;
                    }
                }
                catch (Exception ex) when (ex is SocketException || ex is ArgumentException)
                {
                    Log.TraceMsg("Cannot resolve {0}: {1}", host, ex.Message);
                    errorMessage = PageStrings.ControllerPage_InvalidEntry;
                    return true;
                }
            }

            controller = host;
            if (testConnection)
            {
                result = TestConnectHost(host, port, out errorMessage, isIpAddress);
                return true;
            }

            // Success together with false means valid but untested.
            result = TestAddressResult.Success;
            return false;
        }

        /// <summary>
        /// Checks the form of the WebSocket VDA's enrolment token (a JSON Web Token that has not expired).
        /// </summary>
        /// <param name="error">The reason for the user; null when the token is valid or empty.</param>
        public static bool ValidateVdaWebToken(string token, out string error)
        {
            error = null;
            // An empty token gives false with a null error, so callers can tell "nothing entered"
            // from "invalid".
            if (string.IsNullOrWhiteSpace(token))
            {
                return false;
            }

            XElement payload;
            if (!JsonWebToken.TryReadPayload(token, out payload) || JsonWebToken.IsExpired(payload))
            {
                error = PageStrings.ControllerPage_InvalidEntry;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Finds the sites published in this machine's Active Directory domain (their service connection points),
        /// by site id and name. Throws <see cref="InvalidOperationException"/> when the machine is not in a domain.
        /// </summary>
        public static IDictionary<Guid, string> LookupActiveDirectorySites(Guid siteGuid)
        {
            Domain domain;
            try
            {
                domain = Domain.GetComputerDomain();
            }
            catch (ActiveDirectoryObjectNotFoundException ex)
            {
                // GetComputerDomain throws when the machine is not joined; callers get this
                // documented exception type instead.
                throw new InvalidOperationException("This machine is not in an Active Directory domain.", ex);
            }

            var sites = new Dictionary<Guid, string>();
            using (domain)
            using (var root = domain.GetDirectoryEntry())
            using (var searcher = new DirectorySearcher(root, "(&(objectClass=serviceConnectionPoint)(keywords=ObrotroSite))", new[] { "keywords", "displayName", "cn" }))
            {
                // A nonzero page size turns on paged search, so results beyond the server's size
                // limit are still returned.
                searcher.PageSize = 500;
                using (var found = searcher.FindAll())
                {
                    foreach (SearchResult entry in found)
                    {
                        var keywords = entry.Properties["keywords"].Cast<object>().Select(k => Convert.ToString(k, CultureInfo.InvariantCulture));
                        // The prefix match ignores case. One entry may carry several SiteGuid
                        // keywords; for a repeated id, the first name found wins.
                        foreach (var keyword in keywords.Where(k => k.StartsWith("SiteGuid=", StringComparison.OrdinalIgnoreCase)))
                        {
                            Guid guid;
                            if (Guid.TryParse(keyword.Substring("SiteGuid=".Length), out guid) && !sites.ContainsKey(guid))
                            {
                                // Name falls back from displayName to cn to the id itself.
                                var name = FirstValue(entry, "displayName") ?? FirstValue(entry, "cn") ?? guid.ToString();
                                sites.Add(guid, name);
                            }
                        }
                    }
                }
            }

            // siteGuid is used only in this trace.
            Log.TraceMsg("{0} sites found in Active Directory (current site {1} {2}).", sites.Count, siteGuid, sites.ContainsKey(siteGuid) ? "found" : "not found");
            return sites;
        }

        private static string FirstValue(SearchResult entry, string property)
        {
            var values = entry.Properties[property];
            // Null when the property is missing or empty.
            return values != null && values.Count > 0 ? Convert.ToString(values[0], CultureInfo.InvariantCulture) : null;
        }

        private static bool TrySplitAddress(string address, out string host, out int port)
        {
            host = address;
            // Without an explicit port, 80 is assumed.
            port = DefaultControllerPort;

            if (address.Contains("://"))
            {
                Uri uri;
                if (!Uri.TryCreate(address, UriKind.Absolute, out uri) || string.IsNullOrEmpty(uri.Host))
                {
                    return false;
                }

                host = uri.Host;
                port = uri.Port;
            }
            else
            {
                IPAddress ipAddress;
                var colon = address.LastIndexOf(':');
                // A colon at position 0 is not a port separator, and text that parses as an IP is
                // not split. For example, "ctl1:8080" gives host "ctl1" and port 8080.
                if (colon > 0 && !IPAddress.TryParse(address, out ipAddress))
                {
                    host = address.Substring(0, colon);
                    // NumberStyles.None rejects signs and spaces, such as "ctl1:+80" or "ctl1:
                    // 80". Port 0 and ports above 65535 fail.
                    if (!int.TryParse(address.Substring(colon + 1), NumberStyles.None, CultureInfo.InvariantCulture, out port) || port <= 0 || port > IPEndPoint.MaxPort)
                    {
                        return false;
                    }
                }
            }

            // Uri.Host keeps the brackets of an IPv6 literal; they are stripped before the check.
            host = host.Trim('[', ']');
            // Checks only the host name's form; resolving it is up to the caller.
            return Uri.CheckHostName(host) != UriHostNameType.Unknown;
        }
    }
}
