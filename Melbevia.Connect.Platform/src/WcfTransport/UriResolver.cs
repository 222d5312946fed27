/*
 * Builds endpoint URIs for WCF hosting from a scheme, an address hint and a port. The hint may be
 * an IP literal or a host name. It is resolved, then checked against the machine's own interface
 * addresses; if either step fails, the first unicast address of the first network interface is
 * used instead, with a warning. Plain, broadcast and callback URIs differ only in the final build
 * step. Broadcast turns the address into its subnet broadcast address, and callback picks a random
 * free port. Port helpers shift net.tcp ports by one from the base port and back.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using Melbevia.Platform.Logging;

namespace Melbevia.Platform.WcfTransport
{
    public static class UriResolver
    {
        /// <summary>
        /// Created lazily by the Log property on first use.
        /// </summary>
        private static ILogger _logger = null;

        public static Uri ResolveUri(string scheme, string addressHint, int port)
        {
            Uri uri = null;

            IPAddress address = GetIPAddress(addressHint);
            // A null address means the hint was null, or a host name that resolved to no IPv4
            // address, or the lookup failed.
            if (address != null)
            {
                if (VerifyAddressForMachine(address))
                {
                    uri = BuildUri(scheme, address, port);
                }
                else
                {

                    Log.Warn(
                        "Address {0} not supported on this machine - using 1st NIC address",
                        addressHint);

                    // The fallback can also be null when the first interface has no IPv4 or IPv6
                    // unicast address, and then the method returns null.
                    address = GetFirstNICAddress();
                    if (address != null)
                    {
                        uri = BuildUri(scheme, address, port);
                    }
                }
            }
            else
            {
                Log.Warn(
                    "Address {0} not a valid IP Address - using 1st NIC address",
                    addressHint);

                address = GetFirstNICAddress();
                if (address != null)
                {
                    uri = BuildUri(scheme, address, port);
                }
            }

            return uri;
        }

        /// <summary>
        /// Follows the same resolution and fallback steps as ResolveUri, but builds the URI through
        /// BuildBroadcastUri.
        /// </summary>
        public static Uri ResolveBroadcastUri(string scheme, string addressHint, int port)
        {
            Uri uri = null;

            IPAddress address = GetIPAddress(addressHint);
            if (address != null)
            {
                if (VerifyAddressForMachine(address))
                {
                    uri = BuildBroadcastUri(scheme, address, port);
                }
                else
                {

                    Log.Warn(
                        "Address {0} not supported on this machine - using 1st NIC address",
                        addressHint);

                    address = GetFirstNICAddress();
                    if (address != null)
                    {
                        uri = BuildBroadcastUri(scheme, address, port);
                    }
                }
            }
            else
            {
                Log.Warn(
                    "Address {0} not a valid IP Address - using 1st NIC address",
                    addressHint);

                address = GetFirstNICAddress();
                if (address != null)
                {
                    uri = BuildBroadcastUri(scheme, address, port);
                }
            }

            return uri;
        }

        /// <summary>
        /// Follows the same resolution and fallback steps as ResolveUri. No port is taken, because
        /// BuildCallbackUri chooses a free one.
        /// </summary>
        public static Uri ResolveCallbackUri(string scheme, string addressHint)
        {
            Uri uri = null;

            IPAddress address = GetIPAddress(addressHint);
            if (address != null)
            {
                if (VerifyAddressForMachine(address))
                {
                    uri = BuildCallbackUri(scheme, address);
                }
                else
                {

                    Log.Warn(
                        "Address {0} not supported on this machine - using 1st NIC address",
                        addressHint);

                    address = GetFirstNICAddress();
                    if (address != null)
                    {
                        uri = BuildCallbackUri(scheme, address);
                    }
                }
            }
            else
            {
                Log.Warn(
                    "Address {0} not a valid IP Address - using 1st NIC address",
                    addressHint);

                address = GetFirstNICAddress();
                if (address != null)
                {
                    uri = BuildCallbackUri(scheme, address);
                }
            }

            return uri;
        }

        public static int GetAdjustedPortForScheme(string scheme, int basePort)
        {
            int port = basePort;

            // http and soap.udp keep the base port, net.tcp gets the base port plus one (8000
            // becomes 8001), and any other scheme also keeps it.
            if ((scheme == "http") || 
                (scheme == "soap.udp"))
                port = basePort;
            else if (scheme == "net.tcp")
                port++;
    
            return port;
        }

        public static Uri AdjustUriForScheme(Uri uri)
        {
            UriBuilder builder = new UriBuilder(uri);
            // Reapplies the shift to the URI's own port, so applying it to an already adjusted
            // net.tcp URI moves the port up again.
            builder.Port = GetAdjustedPortForScheme(builder.Scheme, builder.Port);
            return builder.Uri;
        }

        public static Uri GetBaseHostUriFromServiceUri(Uri uri)
        {
            if (uri != null)
            {
                UriBuilder builder = new UriBuilder(uri);
                builder.Path = String.Empty;
                if ((builder.Scheme == "http") ||
                    (builder.Scheme == "soap.udp"))
                {
                    // Port left unchanged
                }
                else if (builder.Scheme == "net.tcp")
                {
                    builder.Port--;
                }
                return builder.Uri;
            }
            // A null URI yields null instead of an exception.
            return null;
        }

        private static Uri BuildUri(string scheme, IPAddress address, int port)
        {
            Uri uri = null;

            // A port of 0 means no port is passed to UriBuilder.
            if (port == 0)
            {
                UriBuilder builder = new UriBuilder(scheme, address.ToString());
                uri = builder.Uri;
            }
            else
            {
                UriBuilder builder = new UriBuilder(scheme, address.ToString(), port);
                uri = builder.Uri;
            }

            return uri;
        }

        private static Uri BuildBroadcastUri(string scheme, IPAddress address, int port)
        {
            Uri uri = null;

            // The mask is null when no interface holds exactly this address, or when the address
            // is IPv6; the address is then used unchanged.
            IPAddress mask = GetIPMaskForAddress(address);
            if (mask != null)
            {
                byte[] maskBytes = mask.GetAddressBytes();
                for (int i=0; i<maskBytes.Length; i++)
                {
                    maskBytes[i] = (byte)~maskBytes[i];
                }

                byte[] addressBytes = address.GetAddressBytes();
                for (int i = 0; i < maskBytes.Length; i++)
                {
                    addressBytes[i] |= maskBytes[i];
                }


                address = new IPAddress(addressBytes);
            }

            if (port == 0)
            {
                UriBuilder builder = new UriBuilder(scheme, address.ToString());
                uri = builder.Uri;
            }
            else
            {
                UriBuilder builder = new UriBuilder(scheme, address.ToString(), port);
                uri = builder.Uri;
            }

            return uri;
        }

        private static Uri BuildCallbackUri(string scheme, IPAddress address)
        {
            Uri uri = null;

            // The seed is the current millisecond, from 0 to 999.
            Random random = new Random(DateTime.Now.Millisecond);
            bool found = false;
            int port = 0;

            while (!found)
            {
                // The upper bound of Random.Next is exclusive, so ports fall from 49152 to 65534.
                port = random.Next(49152, 65535);

                // Counts how many of the three checks below find the candidate port in use; any
                // non-zero count rejects it and another port is drawn.
                int portInUse = 0;

                // Listener and connection tables are read again for every candidate, so each check
                // sees the current state.
                IPGlobalProperties ipGProps = IPGlobalProperties.GetIPGlobalProperties();
                IPEndPoint[] listeners = ipGProps.GetActiveTcpListeners();
                foreach (IPEndPoint endPoint in listeners)
                {
                    if (endPoint.Port == port)
                    {
                        portInUse++;
                        break;
                    }
                }

                listeners = ipGProps.GetActiveUdpListeners();
                foreach (IPEndPoint endPoint in listeners)
                {
                    if (endPoint.Port == port)
                    {
                        portInUse++;
                        break;
                    }
                }

                // IP version 4 only 
                TcpConnectionInformation[] connInfos = ipGProps.GetActiveTcpConnections();
                foreach (TcpConnectionInformation connInfo in connInfos)
                {
                    if (connInfo.LocalEndPoint.Port == port)
                    {
                        portInUse++;
                        break;
                    }
                }

                // The loop continues until a port passes all three checks, with no limit on
                // attempts.
                if (portInUse == 0)
                    found = true;
            }

            UriBuilder builder = new UriBuilder(scheme, address.ToString(), port);
            uri = builder.Uri;

            return uri;
        }

        private static IPAddress GetIPAddress(string addressString)
        {
            IPAddress address = null;

            try
            {
                // A null hint skips parsing and lookup and returns null. A valid IP literal is
                // returned as parsed, without a DNS lookup.
                if ((addressString != null) &&
                    (!IPAddress.TryParse(addressString, out address)))
                {
                    IPHostEntry hostEntry = Dns.GetHostEntry(addressString);
                    if ((hostEntry != null) &&
                        (hostEntry.AddressList != null) &&
                        (hostEntry.AddressList.Length > 0))
                    {
                        // Only the first IPv4 address in the lookup result is kept; a name that
                        // resolves only to IPv6 addresses gives null.
                        foreach (IPAddress addr in hostEntry.AddressList)
                        {
                            if (addr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                            {
                                address = addr;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Lookup errors are logged and not rethrown, so callers see null and fall back to
                // the first interface address.
                Log.Error(
                    "Exception in GetIPAddress: {0}: {1}",
                    addressString, ex.Message);
            }

            return address;
        }

        private static bool VerifyAddressForMachine(IPAddress address)
        {
            bool verified = false;

            // Multicast addresses are accepted without checking any interface.
            if (IsMulticast(address))
                return true;

            NetworkInterface[] ifs = NetworkInterface.GetAllNetworkInterfaces();
            if (ifs != null)
            {
                foreach (NetworkInterface nIf in ifs)
                {
                    IPInterfaceProperties props = nIf.GetIPProperties();
                    foreach (UnicastIPAddressInformation uIp in props.UnicastAddresses)
                    {
                        // An exact match with any local unicast address accepts the hint at once.
                        if (uIp.Address.ToString() == address.ToString())
                        {
                            verified = true;
                            break;
                        }

                        // Packets address padded with 255 on the right should be considered OK
                        byte[] addressIpv4 = address.GetAddressBytes();

                        // If there are no 255 bytes in the address, this can't be used for broadcast
                        bool hasFormattedAddress = false;

                        // A hint with no 255 byte can only match exactly.
                        foreach(byte b in addressIpv4)
                        {
                            if (b == 255)
                            {
                                hasFormattedAddress  = true;
                                break;
                            }
                        }

                        if (hasFormattedAddress && (uIp.Address.AddressFamily == address.AddressFamily))
                        {
                            byte[] unicastIpv4 = uIp.Address.GetAddressBytes();
                            verified = true;
                            for (int byteIdx = 0; byteIdx < addressIpv4.Length; byteIdx++)
                            {
                                if ((addressIpv4[byteIdx] != 255) && (addressIpv4[byteIdx] != unicastIpv4[byteIdx]))
                                    verified = false;
                            }
                        }

                        if (verified)
                            break;
                    }
                    if (verified)
                        break;
                }
            }
            return verified;
        }

        private static bool IsMulticast(IPAddress address)
        {
            bool multicast = false;

            if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
            {
                byte[] byteAddress = address.GetAddressBytes();
                if ((byteAddress != null) && (byteAddress.Length > 0))
                {
                    short firstByte = byteAddress[0];
                    multicast = ((firstByte >= 224) && (firstByte <= 239));
                }

            }
            else if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
            {
                multicast = address.IsIPv6Multicast;
            }

            return multicast;
        }

        private static IPAddress GetFirstNICAddress()
        {
            IPAddress nicAddress = null;

            NetworkInterface[] ifs = NetworkInterface.GetAllNetworkInterfaces();
            if ((ifs != null) &&
                (ifs.Length > 0))
            {
                // Assume first NIC is one we want
                NetworkInterface firstInterface = ifs[0];
                // Only the first interface in the order the platform reports is examined; later
                // interfaces are not tried even if it has no address.
                nicAddress = GetFirstAddressForNIC(firstInterface);
            }
            return nicAddress;
        }

        private static IPAddress GetFirstAddressForNIC(NetworkInterface NIC)
        {
            IPAddress address = null;

            IPInterfaceProperties props = NIC.GetIPProperties();
            foreach (UnicastIPAddressInformation uIp in props.UnicastAddresses)
            {
                // Takes the first IPv4 or IPv6 unicast address in listed order, so the result may
                // be IPv6.
                if ((uIp.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) ||
                    (uIp.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6))
                {
                    address = uIp.Address;
                    break;
                }
            }

            return address;
        }

        private static IPAddress GetIPMaskForAddress(IPAddress address)
        {
            IPAddress mask = null;
            bool maskFound = false;
            NetworkInterface[] ifs = NetworkInterface.GetAllNetworkInterfaces();
            if (ifs != null)
            {
                foreach (NetworkInterface nIf in ifs)
                {
                    IPInterfaceProperties props = nIf.GetIPProperties();
                    foreach (UnicastIPAddressInformation uIp in props.UnicastAddresses)
                    {
                        // An address found on an interface ends the search, but only an IPv4 match
                        // yields a mask; an IPv6 match returns null.
                        if (uIp.Address.ToString() == address.ToString())
                        {
                            if (uIp.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                            {
                                mask = uIp.IPv4Mask;
                            }
                            maskFound = true;
                            break;
                        }
                    }
                    if (maskFound)
                        break;
                }
            }

            return mask;
        }
        
        private static ILogger Log
        {
            get
            {
                // Created on first access and then reused by every static method here.
                if (_logger == null)
                    _logger = LoggingFactory.GetLogger();

                return _logger;
            }
        }
    }
}
