/*
 * Runs the built program as a child process with XDG_DATA_HOME pointed at a fresh temp folder, so
 * each test gets its own credential store, and talks to it through the SoftAP pipe as the pair
 * tool would. Start returns once the first line of standard output has been read. Dispose kills
 * whatever process the test last started.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;
using WifiDirectLegacy;
using Xunit;

public class ProgramTests : IDisposable
{
    private string dataHome = Directory.CreateTempSubdirectory().FullName;
    private Process program;

    // Start the program and wait for its first log line
    private void Start()
    {
        var info = new ProcessStartInfo("dotnet", "WifiDirectLegacy.dll") { RedirectStandardOutput = true };
        info.Environment["XDG_DATA_HOME"] = dataHome;
        program = Process.Start(info);
        program.StandardOutput.ReadLine();
    }

    public void Dispose()
    {
        program.Kill();
    }

    private static string Request(params string[] lines)
    {
        using var pipe = new NamedPipeClientStream("SoftAP");
        pipe.Connect(5000);
        // One argument per line matches the server's ReadLine per argument; the trailing newline
        // lets the last argument be read too.
        new StreamWriter(pipe) { AutoFlush = true }.Write(String.Join("\n", lines) + "\n");
        return new StreamReader(pipe).ReadLine();
    }

    [Fact]
    public void CredentialsAreStoredAndAdvertisedUntilStopOrHangUp()
    {
        Start();
        Assert.Equal("Not available", Request("GetStatus"));
        Assert.Equal("", Request("SetCreds", "Lab AP", "secret123"));
        Assert.Equal("Lab AP", Request("GetStatus"));
        // Stop makes the program exit on its own with code 0, and the stored credentials reappear
        // after the restart below.
        Request("Stop");
        program.WaitForExit(9000);
        Assert.Equal(0, program.ExitCode);
        Start();
        Assert.Equal("Lab AP", Request("GetStatus"));
        // The hang-up goes through the close-event handler; the test expects an "INFO Stopped" log
        // line before exit.
        Process.Start("kill", "-HUP " + program.Id).WaitForExit();
        Assert.True(program.WaitForExit(9000));
        Assert.Contains("INFO Stopped", program.StandardOutput.ReadToEnd());
    }

    [Fact]
    public void RefusedInputIsAnswered()
    {
        Start();
        // A 5-character passphrase is under the 8-character minimum, so the publisher aborts and
        // no status is kept.
        Assert.Equal("Publisher status: Aborted", Request("SetCreds", "Lab AP", "short"));
        // The text comes from IPAddress.Parse's exception, returned by the pipe server's catch.
        Assert.Equal("An invalid IP address was specified.", Request("SetIp", "not-an-ip"));
        Assert.Equal("Not available", Request("GetStatus"));
    }

    [Fact]
    public void DiscoveryIsRelayed()
    {
        Start();
        Request("SetCreds", "Lab AP", "secret123");
        Assert.Equal("", Request("SetIp", "127.0.0.7"));
        using var device = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.255"), DiscoveryServer.DISCOVERY_PORT));
        using var kvrlib = new UdpClient("127.0.0.1", DiscoveryServer.DISCOVERY_PORT);
        device.Client.ReceiveTimeout = kvrlib.Client.ReceiveTimeout = 5000;
        kvrlib.Send(new byte[1], 1);
        IPEndPoint relay = null;
        device.Send(device.Receive(ref relay), 1, relay);
        Assert.Single(kvrlib.Receive(ref relay));
    }
}
