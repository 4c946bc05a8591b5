/*
 * Main window with three buttons. It starts status reception when it loads, opens one Camera
 * window at a time beside itself, shows Rooms as a modal dialog and opens a Netioms window that it
 * owns.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MayBE.x10status.StatusLib;

namespace x10status {
	public class X10_Status : Form {
		public X10_Status() {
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
			this.CameraButton = new System.Windows.Forms.Button();
			this.RoomsButton = new System.Windows.Forms.Button();
			this.NetiomsButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// CameraButton
			// 
			this.CameraButton.Location = new System.Drawing.Point(12, 12);
			this.CameraButton.Name = "CameraButton";
			this.CameraButton.Size = new System.Drawing.Size(75, 23);
			this.CameraButton.TabIndex = 0;
			this.CameraButton.Text = "Camera";
			this.CameraButton.UseVisualStyleBackColor = true;
			this.CameraButton.Click += new System.EventHandler(this.CameraButton_Click);
			// 
			// RoomsButton
			// 
			this.RoomsButton.Location = new System.Drawing.Point(93, 12);
			this.RoomsButton.Name = "RoomsButton";
			this.RoomsButton.Size = new System.Drawing.Size(75, 23);
			this.RoomsButton.TabIndex = 1;
			this.RoomsButton.Text = "Rooms";
			this.RoomsButton.UseVisualStyleBackColor = true;
			this.RoomsButton.Click += new System.EventHandler(this.RoomsButton_Click);
			// 
			// NetiomsButton
			// 
			this.NetiomsButton.Location = new System.Drawing.Point(174, 12);
			this.NetiomsButton.Name = "NetiomsButton";
			this.NetiomsButton.Size = new System.Drawing.Size(75, 23);
			this.NetiomsButton.TabIndex = 2;
			this.NetiomsButton.Text = "Netioms";
			this.NetiomsButton.UseVisualStyleBackColor = true;
			this.NetiomsButton.Click += new System.EventHandler(this.NetiomsButton_Click);
			// 
			// X10_Status
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(261, 47);
			this.Controls.Add(this.CameraButton);
			this.Controls.Add(this.RoomsButton);
			this.Controls.Add(this.NetiomsButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "X10_Status";
			this.ShowIcon = false;
			this.Text = "X10 Status";
			this.Load += new System.EventHandler(this.X10_Status_Load);
			this.ResumeLayout(false);

		}

		#endregion

		private IContainer components = null;
		private Button CameraButton;
		private Button RoomsButton;
		private Button NetiomsButton;

		private void X10_Status_Load(object sender, EventArgs e) {
			McastStatus.Start();
		}
		private void CameraButton_Click(object sender, EventArgs e) {
			// One camera window at a time: the button comes back when that window closes.
			CameraButton.Enabled = false;
			// Opens on the port from GetPort(0), placed at this form's right edge and top;
			// camera_Closed is passed as the close callback.
			new Camera(CameraPort.GetPort(0).Name, new Camera.OnClose(camera_Closed), new Point(Right, Top)).Show();
		}
		private void camera_Closed() {
			CameraButton.Enabled = true;
		}
		private void RoomsButton_Click(object sender, EventArgs e) {
			// The Rooms window is disposed when its dialog closes; it is given this form's Top.
			using (RoomControl rooms = new RoomControl(Top)) {
				rooms.ShowDialog(this);
			}
		}
		private void NetiomsButton_Click(object sender, EventArgs e) {
			new Netioms().Show(this);
		}
	}
}
