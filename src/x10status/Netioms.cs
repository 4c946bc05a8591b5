/*
 * Shows a read-only tool window whose grid lists status entries pushed by the static
 * McastStatus.OnData event, which the form subscribes to on load and leaves on closing. The
 * handler may run off the UI thread, so it hands each status array to doStatus through Invoke.
 * doStatus grows the grid to fit, fills each row, marks lagged entries and resizes the window
 * around the rows and columns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MayBE.x10status.StatusLib;

namespace x10status {
	public class Netioms : Form {
		public Netioms() {
			InitializeComponent();
		}
		protected override void Dispose(Boolean disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.NetiomGrid = new System.Windows.Forms.DataGridView();
			this.Netiom = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.NetiomLocation = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.LastSeen = new System.Windows.Forms.DataGridViewTextBoxColumn();
			((System.ComponentModel.ISupportInitialize)(this.NetiomGrid)).BeginInit();
			this.SuspendLayout();
			// 
			// NetiomGrid
			// 
			this.NetiomGrid.AllowUserToAddRows = false;
			this.NetiomGrid.AllowUserToDeleteRows = false;
			this.NetiomGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.NetiomGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Netiom,
            this.NetiomLocation,
            this.LastSeen});
			this.NetiomGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.NetiomGrid.Location = new System.Drawing.Point(0, 0);
			this.NetiomGrid.Name = "NetiomGrid";
			this.NetiomGrid.ReadOnly = true;
			this.NetiomGrid.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
			this.NetiomGrid.RowHeadersVisible = false;
			this.NetiomGrid.RowTemplate.Height = 18;
			this.NetiomGrid.Size = new System.Drawing.Size(367, 266);
			this.NetiomGrid.TabIndex = 0;
			// 
			// Netiom
			// 
			this.Netiom.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			this.Netiom.HeaderText = "Netiom";
			this.Netiom.Name = "Netiom";
			this.Netiom.ReadOnly = true;
			this.Netiom.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.Netiom.Width = 46;
			// 
			// NetiomLocation
			// 
			this.NetiomLocation.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			this.NetiomLocation.HeaderText = "Location";
			this.NetiomLocation.Name = "NetiomLocation";
			this.NetiomLocation.ReadOnly = true;
			this.NetiomLocation.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.NetiomLocation.Width = 54;
			// 
			// LastSeen
			// 
			this.LastSeen.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			this.LastSeen.HeaderText = "Last Seen";
			this.LastSeen.Name = "LastSeen";
			this.LastSeen.ReadOnly = true;
			this.LastSeen.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.LastSeen.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.LastSeen.Width = 61;
			// 
			// Netioms
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(367, 266);
			this.Controls.Add(this.NetiomGrid);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Netioms";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Netioms";
			this.Load += new System.EventHandler(this.Netioms_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Netioms_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.NetiomGrid)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private IContainer components = null;
		private DataGridView NetiomGrid;
		private DataGridViewTextBoxColumn Netiom;
		private DataGridViewTextBoxColumn NetiomLocation;
		private DataGridViewTextBoxColumn LastSeen;

		private void Netioms_Load(object sender, EventArgs e) {
			McastStatus.OnData += new StatusEventHandler(stat_OnData);
		}
		private void Netioms_FormClosing(object sender, FormClosingEventArgs e) {
			McastStatus.OnData -= new StatusEventHandler(stat_OnData);
		}
		private delegate void DoStatus(NetiomStatus[] netioms);
		private void stat_OnData(object sender, StatusEventArgs e) {
			// Invoke needs a window handle, so events arriving before the handle exists are
			// dropped.
			if (this.IsHandleCreated) {
				this.Invoke(new DoStatus(doStatus), new Object[] { e.Netioms });
			}
		}
		private void doStatus(NetiomStatus[] netioms) {
			// Rows are only ever added, so a shorter array leaves the extra earlier rows showing
			// their previous values.
			if (netioms.Length > NetiomGrid.Rows.Count) NetiomGrid.Rows.Add(netioms.Length - NetiomGrid.Rows.Count);
			for (int i = 0; i < netioms.Length; ++i) {
				NetiomGrid.Rows[i].SetValues(netioms[i].ToArray());
				if (netioms[i].Lagged) NetiomGrid.Rows[i].Cells[2].Style.BackColor = Color.PaleVioletRed;
				else NetiomGrid.Rows[i].Cells[2].Style.BackColor = NetiomGrid.Rows[i].Cells[1].Style.BackColor;
			}
			// The height is 47 plus 18 per row (the row template height), so 3 rows give 47 + 54 =
			// 101.
			this.Height = 47 + NetiomGrid.RowCount * NetiomGrid.RowTemplate.Height;
			this.Width = 9 + NetiomGrid.Columns[0].Width + NetiomGrid.Columns[1].Width + NetiomGrid.Columns[2].Width;
			NetiomGrid.ClearSelection();
		}
	}
}
