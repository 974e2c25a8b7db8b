// Stand-in for the Windows service control manager: every service reports Running
namespace System.ServiceProcess;

public enum ServiceControllerStatus { Running }

public class ServiceController
{
    public ServiceControllerStatus Status = ServiceControllerStatus.Running;

    public ServiceController(string name)
    {
    }
}
