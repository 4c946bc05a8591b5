/*
 * Sends one room command as a single UTF-8 datagram to the status group's command port, routed out
 * through the status interface; the group, port and interface come from McastStatus's settings.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace MayBE.x10status.StatusLib
{
    /// <summary>
    /// Sets a room occupied or not: "room, name, 1|0" sent to the status group's command port.
    /// </summary>
    public class Command
    {
        private string room;
        private bool on;

        public Command(string room, bool on)
        {
            this.room = room;
            this.on = on;
        }

        public void Send()
        {
            // Tab-separated, as in "room\tStudy\t1", the same form the status datagram uses for
            // rooms.
            byte[] data = Encoding.UTF8.GetBytes("room\t" + room + "\t" + (on ? "1" : "0"));
            using (UdpClient client = new UdpClient())
            {
                client.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface,
                    McastStatus.Interface.GetAddressBytes());
                client.Send(data, data.Length, new IPEndPoint(McastStatus.Group, McastStatus.CommandPort));
            }
        }
    }
}
