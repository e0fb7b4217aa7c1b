/*
 * Runs Native.exe commands through Helper.Run and checks their exit codes and standard output.
 * Protected bytes must round-trip back to the input, and bytes never protected must fail. The dns
 * and network-context commands run inside a fresh Namespace so their answers come from its fixed
 * adapters, routes and resolv.conf.
 */
using System.Text;
using Xunit;

public class CommandTests {
    [Fact]
    public void ProtectThenUnprotectGivesBackTheInput() {
        var input = Encoding.UTF8.GetBytes("subscription secret");
        byte[] protectedBytes, plain;
        Assert.Equal(0, Helper.Run(input, out protectedBytes, null, "protect"));
        Assert.NotEqual(input, protectedBytes);
        Assert.Equal(0, Helper.Run(protectedBytes, out plain, null, "unprotect"));
        Assert.Equal(input, plain);
    }

    [Fact]
    public void UnprotectOfForeignBytesExitsOne() {
        byte[] output;
        Assert.Equal(1, Helper.Run(Encoding.UTF8.GetBytes("never protected"), out output, null, "unprotect"));
    }

    [Fact]
    public void DnsWritesTheFirstIPv4ServerOfAnAdapterWithAGateway() {
        using (var netns = new Namespace()) {
            string output;
            Assert.Equal(0, Helper.Run(out output, netns.Name, "dns"));
            Assert.Equal("192.0.2.53", output);
            // With the default route gone, no adapter has a gateway, so dns exits 1 and writes
            // nothing.
            Helper.Shell("ip -n $0 route del default", netns.Name);
            Assert.Equal(1, Helper.Run(out output, netns.Name, "dns"));
            Assert.Equal("", output);
        }
    }

    [Fact]
    public void NetworkContextListsTheLanButNotTheVpnOrLinkLocal() {
        using (var netns = new Namespace()) {
            string output;
            Assert.Equal(0, Helper.Run(out output, netns.Name, "network-context"));
            Assert.Equal("LAN 198.51.100.7/24\nLOCAL 198.51.100.7\nLAN 2001:db8:1::7/64\nLOCAL 2001:db8:1::7\nLOCAL 198.51.100.1\nLOCAL 2001:db8::53\nLOCAL 192.0.2.53\nLOCAL 192.0.2.54\n", output);
        }
    }

    [Fact]
    public void OtherArgumentsExitTwo() {
        string output;
        Assert.Equal(2, Helper.Run(out output, null));
        // A bare guard exits 2, while the guard tests show that malformed guard arguments exit 1.
        Assert.Equal(2, Helper.Run(out output, null, "connect"));
        Assert.Equal(2, Helper.Run(out output, null, "guard"));
    }
}
