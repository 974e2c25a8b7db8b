using System;
using System.ServiceProcess;

namespace WifiDirectLegacy;

static class ServiceCtrl
{
    // Empty when Internet Connection Sharing, which gives the devices addresses, runs
    public static string ServiceCheck()
    {
        string ret = String.Empty;
        // SharedAccess is the service name of Internet Connection Sharing.
        var status = new ServiceController("SharedAccess").Status;
        if (status != ServiceControllerStatus.Running)
        {
            // For example "SharedAccess is Stopped".
            ret = "SharedAccess is " + status;
        }
        return ret;
    }
}
