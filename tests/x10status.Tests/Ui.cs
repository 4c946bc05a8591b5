using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The forms of one test are made and pumped on that test's thread, one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace x10status.Tests
{
    static class Ui
    {
        public static readonly string Folder = Path.GetDirectoryName(new Uri(typeof(Ui).Assembly.CodeBase).LocalPath);

        /// <summary>
        /// Runs the forms' messages until done is true; false when it isn't within 15 seconds.
        /// </summary>
        public static bool PumpUntil(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.Elapsed.TotalSeconds > 15)
                    return false;
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        public static Process Start(string exe, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", Path.Combine(Folder, exe) + " " + arguments);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            return Process.Start(start);
        }
    }

    /// <summary>
    /// The status server's side of the wire, on the settings the program reads.
    /// </summary>
    static class StatusServer
    {
        static readonly IPAddress group = IPAddress.Parse(ConfigurationManager.AppSettings["StatusGroup"]);
        static readonly IPAddress iface = IPAddress.Parse(ConfigurationManager.AppSettings["StatusInterface"]);

        public static void Send(string status)
        {
            byte[] data = Encoding.UTF8.GetBytes(status);
            using (UdpClient client = new UdpClient())
            {
                client.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, iface.GetAddressBytes());
                client.Send(data, data.Length, new IPEndPoint(group, int.Parse(ConfigurationManager.AppSettings["StatusPort"])));
            }
        }

        public static UdpClient ListenForCommands()
        {
            UdpClient client = new UdpClient();
            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            client.Client.Bind(new IPEndPoint(IPAddress.Any, int.Parse(ConfigurationManager.AppSettings["CommandPort"])));
            client.JoinMulticastGroup(group, iface);
            client.Client.ReceiveTimeout = 2000;
            return client;
        }
    }

    /// <summary>
    /// The camera stand-in on port 80, for the camera hosts that /etc/hosts points at this machine
    /// and for localhost, whose ServicePoint the Mjpeg tests use apart from the cameras'.
    /// </summary>
    public class CameraServerFixture : IDisposable
    {
        readonly Process server = Ui.Start("CameraServer.exe", "axis1=CAMERA_USER:CAMERA_PASSWORD axis2=CAMERA_USER:CAMERA_PASSWORD localhost=CAMERA_USER:CAMERA_PASSWORD");

        public CameraServerFixture()
        {
            // Camera raises the per-host connection limit once its first stream has started, as the
            // program's first use of HTTP. Here other tests may have spoken HTTP before, and a host's
            // limit is fixed when it is first used, so it is raised before any of them.
            ServicePointManager.DefaultConnectionLimit = 6;
            server.OutputDataReceived += delegate { };
            server.BeginOutputReadLine();
            Assert.True(Ui.PumpUntil(delegate
            {
                try
                {
                    new TcpClient("127.0.0.1", 80).Close();
                    return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            }));
        }

        public void Dispose()
        {
            server.Kill();
        }
    }

    [CollectionDefinition("Cameras")]
    public class CamerasCollection : ICollectionFixture<CameraServerFixture>
    {
    }
}
