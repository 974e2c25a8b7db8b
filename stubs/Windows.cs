// Stand-in for Windows namespaces that LegacyAP.cs names
namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Networking.NetworkOperators { }

namespace System.Runtime.InteropServices.WindowsRuntime { }
