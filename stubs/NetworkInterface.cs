// Stand-in for System.Net.NetworkInformation.NetworkInterface under Mono, which does not implement
// UnicastIPAddressInformation.PrefixLength. Every other member is handed on to Mono's own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

class NetworkInterface {
    readonly System.Net.NetworkInformation.NetworkInterface adapter;

    NetworkInterface(System.Net.NetworkInformation.NetworkInterface adapter) {
        this.adapter = adapter;
    }

    public string Name { get { return adapter.Name; } }

    public string Description { get { return adapter.Description; } }

    public OperationalStatus OperationalStatus { get { return adapter.OperationalStatus; } }

    public NetworkInterfaceType NetworkInterfaceType { get { return adapter.NetworkInterfaceType; } }

    public static NetworkInterface[] GetAllNetworkInterfaces() {
        return System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces().Select(a => new NetworkInterface(a)).ToArray();
    }

    public Properties GetIPProperties() {
        var properties = adapter.GetIPProperties();
        return new Properties {
            UnicastAddresses = properties.UnicastAddresses.Select(u => new Unicast { Address = u.Address, PrefixLength = PrefixLength(u) }).ToList(),
            GatewayAddresses = properties.GatewayAddresses,
            DnsAddresses = properties.DnsAddresses
        };
    }

    // IPv4 counts the set bits of the mask; IPv6 takes the third field, in hex, of the line of
    // /proc/net/if_inet6 whose address and interface name match, and 0 when none does.
    int PrefixLength(UnicastIPAddressInformation unicast) {
        if (unicast.Address.AddressFamily == AddressFamily.InterNetwork) {
            return unicast.IPv4Mask.GetAddressBytes().Sum(b => Convert.ToString(b, 2).Count(c => c == '1'));
        }
        var hex = string.Concat(unicast.Address.GetAddressBytes().Select(b => b.ToString("x2")));
        foreach (var line in File.ReadAllLines("/proc/net/if_inet6")) {
            var fields = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (fields[0] == hex && fields[5] == Name) return Convert.ToInt32(fields[2], 16);
        }
        return 0;
    }

    public class Properties {
        public List<Unicast> UnicastAddresses;
        public GatewayIPAddressInformationCollection GatewayAddresses;
        public IPAddressCollection DnsAddresses;
    }

    public class Unicast {
        public IPAddress Address;
        public int PrefixLength;
    }
}
