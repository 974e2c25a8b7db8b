// Stand-in for kernel32's SetConsoleCtrlHandler: SIGHUP is the close event, then exit
using System.Runtime.InteropServices;

namespace WifiDirectLegacy;

static class ConsoleCtrlHandler
{
    public enum CtrlType { CTRL_CLOSE_EVENT }

    public delegate bool HandlerRoutine(CtrlType sig);

    private static PosixSignalRegistration hangUp;

    public static bool SetConsoleCtrlHandler(HandlerRoutine handler, bool add)
    {
        // add is ignored here, unlike kernel32.
        hangUp = PosixSignalRegistration.Create(PosixSignal.SIGHUP, context => handler(CtrlType.CTRL_CLOSE_EVENT));
        return true;
    }
}
