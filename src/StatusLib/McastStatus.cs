/*
 * Receives status datagrams on a background thread, keeps the rooms of the latest one in Rooms and
 * passes its Netioms to OnData. Start binds and joins once; later calls return at once. Each
 * datagram replaces Rooms as a whole, so a room missing from it disappears, and a reader sees
 * either the old array or the new one.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MayBE.x10status.StatusLib
{
    /// <summary>
    /// The house's status as the X10 status server multicasts it: one datagram of UTF-8 text,
    /// one item a line, tab-separated: "room, name, 1|0" and "netiom, name, location, last seen".
    /// </summary>
    public static class McastStatus
    {
        /// <summary>
        /// These settings are read when the class is first used; a missing or malformed setting
        /// makes that first use throw TypeInitializationException.
        /// </summary>
        internal static readonly IPAddress Group = IPAddress.Parse(ConfigurationManager.AppSettings["StatusGroup"]);
        internal static readonly int StatusPort = int.Parse(ConfigurationManager.AppSettings["StatusPort"]);
        internal static readonly int CommandPort = int.Parse(ConfigurationManager.AppSettings["CommandPort"]);
        internal static readonly IPAddress Interface = IPAddress.Parse(ConfigurationManager.AppSettings["StatusInterface"]);

        private static UdpClient client = null;
        private static StatItem[] rooms = new StatItem[0];

        public static event StatusEventHandler OnData;

        public static StatItem[] Rooms
        {
            get { return rooms; }
        }

        /// <summary>
        /// Joins the status group on the status interface and receives on a background thread.
        /// </summary>
        public static void Start()
        {
            if (client != null)
                return;
            client = new UdpClient();
            // ReuseAddress lets another socket on this host bind the same status port as well.
            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            client.Client.Bind(new IPEndPoint(IPAddress.Any, StatusPort));
            client.JoinMulticastGroup(Group, Interface);
            Thread receiver = new Thread(Receive);
            receiver.IsBackground = true;
            receiver.Start();
        }

        private static void Receive()
        {
            IPEndPoint from = null;
            while (true)
            {
                List<StatItem> items = new List<StatItem>();
                List<NetiomStatus> netioms = new List<NetiomStatus>();
                // A line that is neither a three-field room line nor a four-field netiom line is
                // skipped, and any room value other than "1" means unoccupied. A netiom time that
                // does not match the format throws FormatException, which nothing here catches.
                foreach (string line in Encoding.UTF8.GetString(client.Receive(ref from)).Split('\n'))
                {
                    string[] f = line.TrimEnd('\r').Split('\t');
                    if (f[0] == "room" && f.Length == 3)
                        items.Add(new StatItem(f[1], f[2] == "1"));
                    else if (f[0] == "netiom" && f.Length == 4)
                        netioms.Add(new NetiomStatus(f[1], f[2],
                            DateTime.ParseExact(f[3], "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)));
                }
                rooms = items.ToArray();
                StatusEventHandler handler = OnData;
                // OnData is raised on the receiver thread, with a null sender.
                if (handler != null)
                    handler(null, new StatusEventArgs(netioms.ToArray()));
            }
        }
    }
}
