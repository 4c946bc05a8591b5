// Stand-in for the house's network cameras, which can't be reached here. An HTTP server on
// 127.0.0.1 (port 80, or the port given as an argument) that serves both URL forms of CameraPort,
// /mjpg/video.mjpg?camera=&resolution=&fps= and /axis-cgi/mjpg/video.cgi?camera=&resolution=,
// as a multipart JPEG stream. Each frame shows the host, the camera number, a frame count and
// the size, at the requested fps (0: a few a second). Arguments host=user:password make that
// host answer 401 with a Basic challenge until that credential comes. Other paths answer 404.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CameraServer
{
    class Program
    {
        static readonly Dictionary<string, string> credentials = new Dictionary<string, string>();
        static readonly object drawing = new object();

        static void Main(string[] args)
        {
            int port = 80;
            foreach (string arg in args)
            {
                int eq = arg.IndexOf('=');
                if (eq < 0)
                    port = int.Parse(arg);
                else
                    credentials[arg.Substring(0, eq)] = Convert.ToBase64String(Encoding.UTF8.GetBytes(arg.Substring(eq + 1)));
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Serving the cameras on {0}", listener.LocalEndpoint);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Thread t = new Thread(() => Serve(client));
                t.IsBackground = true;
                t.Start();
            }
        }

        static void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string[] request = reader.ReadLine().Split(' ');
                    Uri uri = new Uri("http://camera" + request[1]);
                    string host = "", authorization = "";
                    string line;
                    while ((line = reader.ReadLine()) != "")
                    {
                        if (line.StartsWith("Host:", StringComparison.OrdinalIgnoreCase))
                            host = line.Substring(5).Trim().Split(':', '.')[0];
                        else if (line.StartsWith("Authorization:", StringComparison.OrdinalIgnoreCase))
                            authorization = line.Substring(14).Trim();
                    }
                    Console.WriteLine("{0} {1}", host, request[1]);
                    if (credentials.ContainsKey(host) && authorization != "Basic " + credentials[host])
                    {
                        Write(stream, "HTTP/1.1 401 Unauthorized\r\nWWW-Authenticate: Basic realm=\"" + host
                            + "\"\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                        return;
                    }
                    if (uri.AbsolutePath != "/mjpg/video.mjpg" && uri.AbsolutePath != "/axis-cgi/mjpg/video.cgi")
                    {
                        Write(stream, "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                        return;
                    }
                    Dictionary<string, string> query = new Dictionary<string, string>();
                    foreach (string pair in uri.Query.TrimStart('?').Split('&'))
                        query[pair.Split('=')[0]] = pair.Substring(pair.IndexOf('=') + 1);
                    SendFrames(stream, host, query["camera"], SizeOf(query["resolution"]),
                        query.ContainsKey("fps") ? int.Parse(query["fps"]) : 0);
                }
            }
            catch (Exception)
            {
                // The client went away, or asked for what no camera serves: that connection ends.
            }
        }

        static Size SizeOf(string resolution)
        {
            switch (resolution)
            {
                case "4CIF":
                case "D1":
                    return new Size(704, 576);
                case "2CIF":
                    return new Size(704, 288);
                case "CIF":
                    return new Size(352, 288);
                case "QCIF":
                    return new Size(176, 144);
            }
            string[] wh = resolution.Split('x');
            return new Size(int.Parse(wh[0]), int.Parse(wh[1]));
        }

        static void SendFrames(NetworkStream stream, string host, string camera, Size size, int fps)
        {
            Write(stream, "HTTP/1.1 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=frame\r\nConnection: close\r\n\r\n");
            for (int frame = 1; ; frame++)
            {
                MemoryStream jpeg = new MemoryStream();
                // libgdiplus draws text on one thread at a time.
                lock (drawing)
                {
                    using (Font font = new Font(FontFamily.GenericSansSerif, size.Height / 12f, GraphicsUnit.Pixel))
                    using (Bitmap bitmap = new Bitmap(size.Width, size.Height))
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        g.Clear(Color.DarkSlateGray);
                        g.DrawString(String.Format("{0}\ncamera {1}\nframe {2}\n{3}x{4}", host, camera, frame, size.Width, size.Height),
                            font, Brushes.White, 4, 4);
                        bitmap.Save(jpeg, ImageFormat.Jpeg);
                    }
                }
                Write(stream, "--frame\r\nContent-Type: image/jpeg\r\nContent-Length: " + jpeg.Length + "\r\n\r\n");
                jpeg.WriteTo(stream);
                Write(stream, "\r\n");
                Thread.Sleep(1000 / (fps > 0 ? fps : 4));
            }
        }

        static void Write(Stream stream, string text)
        {
            byte[] data = Encoding.ASCII.GetBytes(text);
            stream.Write(data, 0, data.Length);
        }
    }
}
