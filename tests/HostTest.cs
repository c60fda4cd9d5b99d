/*
 * Setup runs in the constructor and cleanup in Dispose, and Run and Restart return only the output
 * printed since they were called. Parallel tests are turned off because the redirected console and
 * the environment variable are shared by the whole process.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test: its own copy of the panel data, the panel stand-in on a free loopback port, an empty
// PERSISTENT_DATA_PATH and the host's scene, with what the program prints captured.
public abstract class HostTest : IDisposable
{
    protected readonly string Panel;
    protected readonly string DataFile;
    protected readonly string Playlist;
    protected readonly string StartScreen;
    readonly string folder = Directory.CreateTempSubdirectory("iptv").FullName;
    readonly HttpListener panel;
    readonly TextWriter console = Console.Out;
    readonly StringWriter output = new StringWriter();

    protected HostTest(bool gzip = false)
    {
        DataFile = Path.Combine(folder, "panel.json");
        File.Copy(Path.Combine(AppContext.BaseDirectory, "panel.json"), DataFile);
        // Binding to port 0 lets the OS pick a free port, which is then released so the panel
        // server can bind it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        panel = PanelServer.Start(port, DataFile, gzip);
        Panel = "http://127.0.0.1:" + port;
        Playlist = Panel + "/get.php?username=demo&password=demo123&type=m3u_plus&output=ts";
        // Set before Restart, since persistentDataPath reads this variable on every access.
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Path.Combine(folder, "data"));
        // Redirected before Restart so the start screen is captured too.
        Console.SetOut(output);
        StartScreen = Restart();
    }

    // What the program printed for one typed command.
    protected string Run(string command)
    {
        int start = output.GetStringBuilder().Length;
        Host.Execute(command);
        return output.ToString().Substring(start);
    }

    protected string Restart()
    {
        int start = output.GetStringBuilder().Length;
        Host.Start();
        return output.ToString().Substring(start);
    }

    protected void EditData(string from, string to)
    {
        // A plain text replace on the panel's data copy; if from is absent, the file stays
        // unchanged.
        File.WriteAllText(DataFile, File.ReadAllText(DataFile).Replace(from, to));
    }

    protected void StopPanel() => panel.Stop();

    public void Dispose()
    {
        panel.Close();
        Console.SetOut(console);
        Directory.Delete(folder, true);
    }
}
