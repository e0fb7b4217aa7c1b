// Stand-in for System.Security.Principal.WindowsIdentity, which Mono does not implement: the
// current Unix user's SID in the form Unix accounts take, S-1-22-1-<uid>.
using System.Runtime.InteropServices;
using System.Security.Principal;

class WindowsIdentity {
    [DllImport("libc")]
    static extern uint getuid();

    public SecurityIdentifier User { get; private set; }

    public static WindowsIdentity GetCurrent() {
        return new WindowsIdentity { User = new SecurityIdentifier("S-1-22-1-" + getuid()) };
    }
}
