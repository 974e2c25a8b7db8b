/*
 * Runs a background loop that accepts one client at a time on the named pipe, reads a command and
 * its arguments line by line, hands them to the ISoftAP it was given, and writes back a single
 * line: the call's result, an empty line, an error message or "Unknown command". The constructor
 * starts the loop at once. Close sets the shared closed flag before disposing the pipe, so the
 * loop ends instead of rebuilding the pipe and the handler stops logging the errors that follow.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Net;
using System.Threading;
using Kvaser.Kvrlib;

namespace PairToolLib;

// Serves the pair tool on the named pipe SoftAP, one request a connection
public class WiFiPipeServer
{
    private ISoftAP softAP;
    private NamedPipeServerStream pipe = new NamedPipeServerStream("SoftAP");
    /// <summary>
    /// Written by Close on the caller's thread and read by the serve thread.
    /// </summary>
    private volatile bool closed;

    public WiFiPipeServer(ISoftAP softAP)
    {
        this.softAP = softAP;
        new Thread(Serve) { IsBackground = true }.Start();
    }

    private void Serve()
    {
        while (!closed)
        {
            bool connected = false;
            try
            {
                pipe.WaitForConnection();
                connected = true;
                try
                {
                    Answer();
                }
                finally
                {
                    // Runs even when Answer throws, freeing the single server instance for the
                    // next client.
                    pipe.Disconnect();
                }
            }
            catch
            {
                // A client gone early, or Close
                if (!connected && !closed)
                {
                    // Only when the wait itself failed and Close was not called; the stream is
                    // replaced by a fresh one before the next wait.
                    pipe.Dispose();
                    pipe = new NamedPipeServerStream("SoftAP");
                }
            }
        }
    }

    // The command and each argument on a line; one line answers
    private void Answer()
    {
        var reader = new StreamReader(pipe);
        string ret = String.Empty;
        try
        {
            switch (reader.ReadLine())
            {
                case "GetStatus":
                    ret = softAP.GetStatus();
                    break;
                case "SetCreds":
                    ret = softAP.SetCreds(reader.ReadLine(), reader.ReadLine());
                    break;
                case "SetIp":
                    softAP.SetIp(new Kvrlib.Address { address = IPAddress.Parse(reader.ReadLine()).GetAddressBytes() });
                    break;
                case "Stop":
                    softAP.Stop();
                    break;
                default:
                    ret = "Unknown command";
                    break;
            }
        }
        catch (Exception e) when (!closed)
        {
            // When closed, the exception is not caught here and falls through to Serve's catch
            // instead.
            Logger.WriteLine(Logger.LogLevel.ERROR, e.Message);
            ret = e.Message;
        }
        // Reached after a handled error too, so a client waiting on ReadLine still gets its line,
        // such as the parse error for a bad SetIp.
        new StreamWriter(pipe) { AutoFlush = true }.WriteLine(ret);
    }

    public void Close()
    {
        closed = true;
        pipe.Dispose();
    }
}
