// Stand-in for the Obrotro.Xaxd.Rendezvous library (Rendezvous protocol support of the VDA): syntax check of a Rendezvous proxy.
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;

namespace Obrotro.Xaxd.Rendezvous
{
    public static class ProxyValidation
    {
        public enum ProxyValidationResult
        {
            Success,

            /// <summary>No proxy given.</summary>
            Empty,

            /// <summary>Not in the form host:port (or [IPv6]:port).</summary>
            InvalidFormat,

            /// <summary>The host is neither a valid host name nor a valid IP address.</summary>
            InvalidHost,

            /// <summary>The port is not a number from 1 to 65535.</summary>
            InvalidPort
        }

        /// <summary>
        /// Checks that <paramref name="address"/> and <paramref name="proxy"/> (the proxy as entered and as it will be used;
        /// callers usually pass the same value twice) are each a proxy in the form host:port, where host is a host name,
        /// an IPv4 address or a bracketed IPv6 address and port is 1-65535. Returns the first problem found.
        /// </summary>
        public static ProxyValidationResult ValidateProxy(string address, string proxy)
        {
            var result = ValidateHostAndPort(address);
            if (result != ProxyValidationResult.Success)
            {
                return result;
            }

            return ValidateHostAndPort(proxy);
        }

        private static ProxyValidationResult ValidateHostAndPort(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return ProxyValidationResult.Empty;
            }

            value = value.Trim();
            string host;
            string port;
            if (value.StartsWith("[", StringComparison.Ordinal))
            {
                int close = value.IndexOf(']');
                if (close < 0 || close + 1 >= value.Length || value[close + 1] != ':')
                {
                    return ProxyValidationResult.InvalidFormat;
                }

                host = value.Substring(1, close - 1);
                port = value.Substring(close + 2);
                IPAddress ipv6;
                if (!IPAddress.TryParse(host, out ipv6) || ipv6.AddressFamily != AddressFamily.InterNetworkV6)
                {
                    return ProxyValidationResult.InvalidHost;
                }
            }
            else
            {
                int colon = value.IndexOf(':');
                if (colon < 0 || colon != value.LastIndexOf(':'))
                {
                    return ProxyValidationResult.InvalidFormat;
                }

                host = value.Substring(0, colon);
                port = value.Substring(colon + 1);
                if (!IsValidHost(host))
                {
                    return ProxyValidationResult.InvalidHost;
                }
            }

            return IsValidPort(port) ? ProxyValidationResult.Success : ProxyValidationResult.InvalidPort;
        }

        private static bool IsValidPort(string port)
        {
            if (port.Length == 0 || port.Length > 5)
            {
                return false;
            }

            foreach (char c in port)
            {
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }

            int number = int.Parse(port, NumberStyles.None, CultureInfo.InvariantCulture);
            return number >= 1 && number <= 65535;
        }

        /// <summary>
        /// A dotted IPv4 address (four numbers 0-255), or a host name: labels of 1-63 letters, digits and hyphens,
        /// not starting or ending with a hyphen, 253 characters at most.
        /// </summary>
        private static bool IsValidHost(string host)
        {
            if (host.Length == 0 || host.Length > 253)
            {
                return false;
            }

            var labels = host.Split('.');
            bool allNumeric = true;
            foreach (var label in labels)
            {
                if (label.Length == 0 || label.Length > 63 || label[0] == '-' || label[label.Length - 1] == '-')
                {
                    return false;
                }

                foreach (char c in label)
                {
                    bool digit = c >= '0' && c <= '9';
                    bool letter = (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
                    if (!digit && !letter && c != '-')
                    {
                        return false;
                    }

                    if (!digit)
                    {
                        allNumeric = false;
                    }
                }
            }

            if (!allNumeric)
            {
                return true;
            }

            if (labels.Length != 4)
            {
                return false;
            }

            foreach (var label in labels)
            {
                if (label.Length > 3 || int.Parse(label, NumberStyles.None, CultureInfo.InvariantCulture) > 255)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
