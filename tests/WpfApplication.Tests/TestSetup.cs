using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace WpfApplication.Tests;

internal static class TestSetup
{
    /// <summary>
    /// Datamanager keeps its database under the user's local application data folder: point that at a fresh temporary folder
    /// before any test touches it, and create the database as the program does at start.
    /// </summary>
    [ModuleInitializer]
    internal static void Init()
    {
        string dir = Path.Combine(Path.GetTempPath(), "rn-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
        Environment.SetEnvironmentVariable("LOCALAPPDATA", dir);
        LorlaRix.Datamanager.ConsoleInitialize();
    }

    /// <summary>A loopback port that nothing listens on now</summary>
    internal static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
