/*
 * Copies /bin/sleep under the client's file name to stand in as the host. The guard command runs
 * against the host's process id, and the test checks that guard prints READY, stays alive while
 * the host runs and exits 0 once it ends. A second test checks that malformed arguments exit 1
 * silently, and that a process other than the client gives ERROR.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class GuardTests {
    [Fact]
    public void GuardIsReadyAndEndsWithTheClient() {
        // A native program that waits stands in for the client, under the client's name.
        var client = Path.Combine(Helper.Folder, "MeowMeow VPN.exe");
        File.Copy("/bin/sleep", client, true);
        using (var host = Process.Start(client, "4"))
        using (var guard = Helper.Start(null, "guard", host.Id.ToString(), "0123abcd")) {
            Assert.Equal("READY", guard.StandardOutput.ReadLine());
            // The host sleeps 4 seconds, so guard must still be running after 1.
            Assert.False(guard.WaitForExit(1000));
            Assert.False(host.HasExited);
            host.WaitForExit();
            Assert.True(guard.WaitForExit(5000));
            Assert.Equal(0, guard.ExitCode);
        }
    }

    [Fact]
    public void GuardRejectsBadArgumentsAndOtherProcesses() {
        string output;
        foreach (var args in new[] { new[] { "guard", "client" }, new[] { "guard", "1", "ABC" }, new[] { "guard", "1", "0123456789abcdef0" } }) {
            Assert.Equal(1, Helper.Run(out output, null, args));
            Assert.Equal("", output);
        }
        // The test runner's own process is not the client, so guard reports ERROR.
        Assert.Equal(1, Helper.Run(out output, null, "guard", Environment.ProcessId.ToString()));
        Assert.Equal("ERROR\n", output);
    }
}
