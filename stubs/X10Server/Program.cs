// Stand-in for the X10 status server, which can't be had here. It multicasts a status every
// second, in the format the program reads: a few rooms and a few Netioms, one of which stopped
// reporting minutes ago and so is lagged. It applies each room command it receives to the rooms
// it reports, and prints it. Its sockets join and send through StatusInterface.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace X10Server
{
    class Program
    {
        static readonly IPAddress group = IPAddress.Parse(ConfigurationManager.AppSettings["StatusGroup"]);
        static readonly IPAddress iface = IPAddress.Parse(ConfigurationManager.AppSettings["StatusInterface"]);
        static readonly string[] roomNames = { "Lounge", "Kitchen", "Master Bedroom", "Study" };
        static readonly Dictionary<string, bool> rooms = new Dictionary<string, bool>();

        static void Main()
        {
            int statusPort = int.Parse(ConfigurationManager.AppSettings["StatusPort"]);
            int commandPort = int.Parse(ConfigurationManager.AppSettings["CommandPort"]);
            foreach (string room in roomNames)
                rooms[room] = room == "Kitchen";
            DateTime stopped = DateTime.Now.AddMinutes(-5);

            UdpClient commands = new UdpClient();
            commands.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            commands.Client.Bind(new IPEndPoint(IPAddress.Any, commandPort));
            commands.JoinMulticastGroup(group, iface);
            Thread listener = new Thread(() => Listen(commands));
            listener.IsBackground = true;
            listener.Start();

            UdpClient status = new UdpClient();
            status.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, iface.GetAddressBytes());
            IPEndPoint to = new IPEndPoint(group, statusPort);
            Console.WriteLine("Multicasting the status to {0} through {1}; commands on port {2}", to, iface, commandPort);
            while (true)
            {
                StringBuilder s = new StringBuilder();
                lock (rooms)
                {
                    foreach (string room in roomNames)
                        s.AppendFormat("room\t{0}\t{1}\n", room, rooms[room] ? "1" : "0");
                }
                string now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                s.AppendFormat("netiom\tNetiom 1\tGarage\t{0}\n", now);
                s.AppendFormat("netiom\tNetiom 2\tPool House\t{0}\n", now);
                s.AppendFormat("netiom\tNetiom 3\tFront Gate\t{0:yyyy-MM-ddTHH:mm:ss}\n", stopped);
                byte[] data = Encoding.UTF8.GetBytes(s.ToString());
                status.Send(data, data.Length, to);
                Thread.Sleep(1000);
            }
        }

        static void Listen(UdpClient commands)
        {
            IPEndPoint from = null;
            while (true)
            {
                string command = Encoding.UTF8.GetString(commands.Receive(ref from));
                string[] f = command.Split('\t');
                lock (rooms)
                {
                    if (f.Length == 3 && f[0] == "room" && rooms.ContainsKey(f[1]))
                        rooms[f[1]] = f[2] == "1";
                    else
                        command = "unknown command: " + command;
                }
                Console.WriteLine(command.Replace('\t', ' '));
            }
        }
    }
}
