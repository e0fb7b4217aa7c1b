// Stand-in for System.Diagnostics.Process under Mono, whose WaitForExit returns at once for a
// process that Mono did not start. Every other member is handed on to Mono's own.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

class Process : IDisposable {
    readonly System.Diagnostics.Process process;

    Process(System.Diagnostics.Process process) {
        this.process = process;
    }

    public ProcessModule MainModule { get { return process.MainModule; } }

    public IntPtr Handle { get { return process.Handle; } }

    public static Process GetProcessById(int processId) {
        return new Process(System.Diagnostics.Process.GetProcessById(processId));
    }

    // Waits until the process is gone from /proc or is a zombie, whose state follows the last ')'.
    public void WaitForExit() {
        var stat = "/proc/" + process.Id + "/stat";
        while (true) {
            try {
                var text = File.ReadAllText(stat);
                if (text.Substring(text.LastIndexOf(')') + 2, 1) == "Z") return;
            } catch (IOException) {
                return;
            }
            Thread.Sleep(100);
        }
    }

    public void Dispose() {
        process.Dispose();
    }
}
