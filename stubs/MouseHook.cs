// Stand-in for the outside WindowsHookSample library (a global mouse-hook sample), which no
// package registry serves. It holds only the member ObdaNor calls, and it installs no hook:
// setting Enabled just stores the value.
namespace WindowsHookSample
{
    /// <summary>
    /// Stand-in for the global mouse hook; Enabled is only a stored flag.
    /// </summary>
    public static class MouseHook
    {
        public static bool Enabled { get; set; }
    }
}
