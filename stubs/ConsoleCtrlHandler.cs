// Stand-in for kernel32's SetConsoleCtrlHandler: SIGHUP is the close event, then exit
using System.Runtime.InteropServices;

namespace WifiDirectLegacy;

static class ConsoleCtrlHandler
{
    public enum CtrlType { CTRL_C_EVENT = 0, CTRL_BREAK_EVENT = 1, CTRL_CLOSE_EVENT = 2 }

    public delegate bool HandlerRoutine(CtrlType sig);

    private static PosixSignalRegistration hangUp;

    public static bool SetConsoleCtrlHandler(HandlerRoutine handler, bool add)
    {
        hangUp = PosixSignalRegistration.Create(PosixSignal.SIGHUP, context => handler(CtrlType.CTRL_CLOSE_EVENT));
        return true;
    }
}
