using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

static class Helper {
    public static readonly string Folder = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../src/bin/Debug/net48"));

    // Starts Native.exe under mono as the client does, inside the network namespace when one is named.
    public static Process Start(string netns, params string[] args) {
        var words = netns == null ? new[] { "mono" } : new[] { "ip", "netns", "exec", netns, "mono" };
        var info = new ProcessStartInfo(words[0], words.Skip(1).Append(Path.Combine(Folder, "Native.exe")).Concat(args));
        info.RedirectStandardInput = info.RedirectStandardOutput = true;
        return Process.Start(info);
    }

    // Runs one command to its end, feeding input to standard input; returns the exit code.
    public static int Run(byte[] input, out byte[] output, string netns, params string[] args) {
        using (var process = Start(netns, args)) {
            process.StandardInput.BaseStream.Write(input, 0, input.Length);
            process.StandardInput.Close();
            var buffer = new MemoryStream();
            process.StandardOutput.BaseStream.CopyTo(buffer);
            process.WaitForExit();
            output = buffer.ToArray();
            return process.ExitCode;
        }
    }

    public static int Run(out string output, string netns, params string[] args) {
        byte[] bytes;
        var code = Run(new byte[0], out bytes, netns, args);
        output = Encoding.UTF8.GetString(bytes);
        return code;
    }

    // Runs a shell script with $0 set to name, failing the test when it fails.
    public static void Shell(string script, string name) {
        using (var process = Process.Start("sh", new[] { "-ec", script, name })) {
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
        }
    }
}

// A network namespace with a veth pair: lan0 has the default route, tailscale0 is a VPN adapter.
sealed class Namespace : IDisposable {
    public readonly string Name = "native" + Guid.NewGuid().ToString("N").Substring(0, 8);

    public Namespace() {
        Helper.Shell(@"ip netns add $0
ip -n $0 link add lan0 type veth peer name tailscale0
ip -n $0 link set lan0 up
ip -n $0 link set tailscale0 up
ip -n $0 addr add 198.51.100.7/24 dev lan0
ip -n $0 addr add 2001:db8:1::7/64 dev lan0 nodad
ip -n $0 addr add 203.0.113.9/28 dev tailscale0
ip -n $0 route add default via 198.51.100.1
mkdir -p /etc/netns/$0
printf 'nameserver 2001:db8::53\nnameserver 192.0.2.53\nnameserver 192.0.2.54\n' > /etc/netns/$0/resolv.conf", Name);
    }

    public void Dispose() {
        Helper.Shell("ip netns del $0; rm -rf /etc/netns/$0", Name);
    }
}
