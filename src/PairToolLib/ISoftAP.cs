/*
 * Contract the pipe server drives: credentials, stop, device address, status.
 */
using Kvaser.Kvrlib;

namespace PairToolLib;

public interface ISoftAP
{
    string SetCreds(string ssid, string pass);
    void Stop();
    void SetIp(Kvrlib.Address devIp);
    string GetStatus();
}
