/*
 * Tests the status library together with the Rooms and Netioms windows, using a StatusServer
 * helper to send status datagrams and to listen for commands. OpenRooms waits until
 * McastStatus.Rooms matches the sent text, opens RoomControl, records its rows, ticks the second
 * row and then runs the given action. The Rooms tests check that Update sends one command for the
 * changed room and that Cancel sends none. The Netioms test sends a status containing an unknown
 * x10 line, then checks the two Netiom rows, their times, and the highlight on the one last seen
 * five minutes ago.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using MayBE.x10status.StatusLib;
using Xunit;

namespace x10status.Tests
{
    public class StatusTests
    {
        /// <summary>
        /// Opens the Rooms window as the main window does, after a status with these rooms;
        /// act runs on the shown window. Returns the rows it listed, as "name=occupied".
        /// </summary>
        static string[] OpenRooms(string rooms, Action<RoomControl> act)
        {
            McastStatus.Start();
            StatusServer.Send(rooms);
            // The sent text is rebuilt from Rooms, so this holds only once a datagram with exactly
            // these rooms has been parsed.
            Assert.True(Ui.PumpUntil(() => String.Join("\n", McastStatus.Rooms.Select(r => "room\t" + r.Name + "\t" + (r.On ? "1" : "0"))) == rooms));
            string[] listed = null;
            using (RoomControl control = new RoomControl(0))
            {
                control.Shown += delegate
                {
                    DataGridView grid = (DataGridView)control.Controls["RoomGrid"];
                    listed = grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["Room"].Value + "=" + r.Cells["Occupied"].Value).ToArray();
                    // Ticks the second room so that Update has one change to send; in the first
                    // test that row is Study, which goes from 0 to 1.
                    grid.Rows[1].Cells["Occupied"].Value = true;
                    act(control);
                };
                control.ShowDialog();
            }
            return listed;
        }

        static string Receive(UdpClient commands)
        {
            IPEndPoint from = null;
            return Encoding.UTF8.GetString(commands.Receive(ref from));
        }

        [Fact]
        public void UpdateSendsACommandForTheRoomTicked()
        {
            using (UdpClient commands = StatusServer.ListenForCommands())
            {
                string[] listed = OpenRooms("room\tHall\t1\nroom\tStudy\t0\nroom\tAttic\t0",
                    control => ((Button)control.Controls["Updater"]).PerformClick());
                Assert.Equal(new[] { "Hall=True", "Study=False", "Attic=False" }, listed);
                Assert.Equal("room\tStudy\t1", Receive(commands));
                // The test takes the SocketException from a second Receive to mean that no second
                // command arrived.
                Assert.Throws<SocketException>(() => Receive(commands));
            }
        }

        [Fact]
        public void CancelSendsNothing()
        {
            using (UdpClient commands = StatusServer.ListenForCommands())
            {
                OpenRooms("room\tHall\t0\nroom\tCellar\t0", control => ((Button)control.Controls["Cancelled"]).PerformClick());
                Assert.Throws<SocketException>(() => Receive(commands));
            }
        }

        [Fact]
        public void NetiomsFollowsTheStatusAndHighlightsTheLaggedModule()
        {
            McastStatus.Start();
            using (Netioms netioms = new Netioms())
            {
                netioms.Show();
                DataGridView grid = (DataGridView)netioms.Controls["NetiomGrid"];
                DateTime now = DateTime.Now;
                StatusServer.Send(String.Format("room\tHall\t1\nnetiom\tN1\tGarage\t{0:yyyy-MM-ddTHH:mm:ss}\nx10\tA1\n"
                    + "netiom\tN2\tGate\t{1:yyyy-MM-ddTHH:mm:ss}\n", now, now.AddMinutes(-5)));
                Assert.True(Ui.PumpUntil(() => grid.Rows.Count == 2));
                Assert.Equal(new object[] { "N1", "Garage", now.ToString("HH:mm:ss") }, grid.Rows[0].Cells.Cast<DataGridViewCell>().Select(c => c.Value));
                Assert.Equal(new object[] { "N2", "Gate", now.AddMinutes(-5).ToString("HH:mm:ss") }, grid.Rows[1].Cells.Cast<DataGridViewCell>().Select(c => c.Value));
                Assert.NotEqual(Color.PaleVioletRed, grid.Rows[0].Cells[2].Style.BackColor);
                Assert.Equal(Color.PaleVioletRed, grid.Rows[1].Cells[2].Style.BackColor);
                // Height is expected to be 47 plus 18 per row, which is 83 for these two rows.
                Assert.Equal(47 + 2 * 18, netioms.Height);
            }
        }
    }
}
