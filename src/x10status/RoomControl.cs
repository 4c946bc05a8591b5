/*
 * Lists rooms with an editable occupied flag taken from McastStatus.Rooms, then on update sends a
 * Command for each room whose flag was changed.
 */
using System;
using System.Windows.Forms;

using MayBE.x10status.StatusLib;

namespace x10status
{
    public partial class RoomControl : Form
    {
        private StatItem[] info;

        private void RoomControl_Load( object sender, EventArgs e ) {
            info = McastStatus.Rooms;
            foreach( StatItem item in info ) {
                int row = RoomGrid.Rows.Add(item.Name);
                RoomGrid.Rows[row].Cells["Occupied"].Value = item.On;
            }
            RoomGrid.ClearSelection();          // don't show a selected row
            Top = TopPosition;
        }

        private void Updater_Click( object sender, EventArgs e ) {
            // Grid rows were added in info order, so row i matches info[i]; unchanged rooms send
            // nothing.
            for( int i = 0; i < info.Length; i++ ) {
                bool state = (bool)RoomGrid.Rows[i].Cells["Occupied"].Value;
                if( state != info[i].On ) {
                    new Command(( string )RoomGrid.Rows[i].Cells["Room"].Value, state).Send();
                }
            }
            Close();
        }
    }
}
