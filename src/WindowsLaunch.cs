static class WindowsLaunch {
    // Handle is asked before every command and takes the arguments it owns, giving their exit code;
    // no argument is its own, so every command goes on to Main.
    public static bool Handle(string[] args, out int code) {
        code = 0;
        return false;
    }
}
