/*
 * Forwards UDP discovery datagrams between a socket bound to loopback on the discovery port and an
 * ephemeral broadcast-enabled socket, each direction on its own background thread. Requests from
 * the local side go to the broadcast endpoint, which setIp replaces; replies go back to the last
 * local sender. Start does nothing while the sockets exist, and Stop closes both and nulls the
 * fields, which ends both loops.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Kvaser.Kvrlib;

namespace WifiDirectLegacy;

// Relays discovery between kvrlib on this computer and the devices on the soft AP's network
class DiscoveryServer
{
    public const int DISCOVERY_PORT = 30200;

    private UdpClient local;
    private UdpClient devices;
    private IPEndPoint broadcast = new IPEndPoint(IPAddress.Broadcast, DISCOVERY_PORT);
    private IPEndPoint localSender;

    public void Start()
    {
        if (local == null)
        {
            local = new UdpClient(new IPEndPoint(IPAddress.Loopback, DISCOVERY_PORT));
            devices = new UdpClient(0) { EnableBroadcast = true };
            Relay(local, devices);
            Relay(devices, local);
        }
    }

    // Until Stop: kvrlib's requests to the devices' broadcast address, their answers back
    private void Relay(UdpClient from, UdpClient to)
    {
        new Thread(() =>
        {
            while (from == local || from == devices)
            {
                try
                {
                    IPEndPoint sender = null;
                    byte[] data = from.Receive(ref sender);
                    if (to == devices)
                    {
                        // Only the latest local sender is kept, so replies go to whichever local
                        // client asked last.
                        localSender = sender;
                    }
                    to.Send(data, data.Length, to == devices ? broadcast : localSender);
                }
                catch
                {
                    // Stop, or a failed send
                }
            }
        }) { IsBackground = true }.Start();
    }

    public void setIp(Kvrlib.Address ip)
    {
        // Replaces the whole endpoint; it applies from the next relayed request.
        broadcast = new IPEndPoint(new IPAddress(ip.address), DISCOVERY_PORT);
    }

    public void Stop()
    {
        local?.Close();
        devices?.Close();
        local = devices = null;
    }
}
