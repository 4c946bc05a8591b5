/*
 * Shows one camera's MJPEG stream in a large picture box, with a strip of up to eight live
 * thumbnails of the other displayable cameras below it. Clicking a thumbnail makes that camera the
 * main view through CurrentCamera, which restarts the main stream and rebuilds the strip. The
 * stream callbacks arrive through Invoke so that picture boxes change only on the UI thread. The
 * form closes itself after it has been inactive for the timer interval, and it stops every stream
 * as it closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Net;

using MayBE.Utilities.Mjpeg;

namespace x10status {
    public class Camera : Form {

        /// <summary>
        /// Matches the 88x72 size of each thumbnail box, so scaled frames fill their slot exactly.
        /// </summary>
        private static readonly Size thumbSize = new Size(88, 72);

        public delegate void OnClose();

        /// <summary>
        /// Invoked once the form has closed, so the caller can react to it.
        /// </summary>
        private OnClose set_button = null;
        private string show;
        private Point where;
        private Mjpeg mjpeg = null;

        /// <summary>
        /// Port currently feeding the main view; DisplayThumbnails compares against it to keep that
        /// camera out of the strip.
        /// </summary>
        private CameraPort cam;
        /// <summary>
        /// These three arrays run in parallel by slot index: box, its stream, and the port name it
        /// shows.
        /// </summary>
        private PictureBox[] Thumbnails = new PictureBox[8];
        private Mjpeg[] ThumbMjpegs = new Mjpeg[8];
        private string[] ThumbNames = new string[8];
        
        #region Designer Code
        private System.Windows.Forms.PictureBox cameraBox;
        private System.Windows.Forms.Label PleaseWait;
        private PictureBox Thumbnail1;
        private PictureBox Thumbnail2;
        private PictureBox Thumbnail3;
        private PictureBox Thumbnail4;
        private PictureBox Thumbnail5;
        private PictureBox Thumbnail6;
        private PictureBox Thumbnail7;
        private PictureBox Thumbnail8;
        /// <summary>
        /// Started on Deactivate and stopped on Activate, so the form closes after 120000 ms (two
        /// minutes) without focus.
        /// </summary>
        private System.Windows.Forms.Timer CloseTimer;
        private System.ComponentModel.IContainer components = null;

        public Camera(string show, OnClose set_button, Point where) {
            InitializeComponent();
            this.show = show;
            this.set_button = set_button;
            this.where = where;
            // Slot order follows the designer x positions 0, 88, … 616, so slot 0 is the leftmost
            // box.
            Thumbnails[0] = Thumbnail1;
            Thumbnails[1] = Thumbnail2;
            Thumbnails[2] = Thumbnail3;
            Thumbnails[3] = Thumbnail4;
            Thumbnails[4] = Thumbnail5;
            Thumbnails[5] = Thumbnail6;
            Thumbnails[6] = Thumbnail7;
            Thumbnails[7] = Thumbnail8;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            if ( disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Camera));
            this.cameraBox = new System.Windows.Forms.PictureBox();
            this.PleaseWait = new System.Windows.Forms.Label();
            this.Thumbnail1 = new System.Windows.Forms.PictureBox();
            this.Thumbnail2 = new System.Windows.Forms.PictureBox();
            this.Thumbnail3 = new System.Windows.Forms.PictureBox();
            this.Thumbnail4 = new System.Windows.Forms.PictureBox();
            this.Thumbnail5 = new System.Windows.Forms.PictureBox();
            this.Thumbnail6 = new System.Windows.Forms.PictureBox();
            this.Thumbnail7 = new System.Windows.Forms.PictureBox();
            this.Thumbnail8 = new System.Windows.Forms.PictureBox();
            this.CloseTimer = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.cameraBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Thumbnail1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Thumbnail2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Thumbnail3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Thumbnail4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Thumbnail5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Thumbnail6)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Thumbnail7)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Thumbnail8)).BeginInit();
            this.SuspendLayout();
            // 
            // cameraBox
            // 
            this.cameraBox.BackColor = System.Drawing.SystemColors.ControlDark;
            this.cameraBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.cameraBox.Location = new System.Drawing.Point(0, 0);
            this.cameraBox.Name = "cameraBox";
            this.cameraBox.Size = new System.Drawing.Size(704, 576);
            this.cameraBox.TabIndex = 0;
            this.cameraBox.TabStop = false;
            // 
            // PleaseWait
            // 
            this.PleaseWait.AutoSize = true;
            this.PleaseWait.BackColor = System.Drawing.Color.Transparent;
            this.PleaseWait.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.PleaseWait.Font = new System.Drawing.Font("Microsoft Sans Serif", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PleaseWait.Location = new System.Drawing.Point(117, 295);
            this.PleaseWait.Name = "PleaseWait";
            this.PleaseWait.Size = new System.Drawing.Size(472, 39);
            this.PleaseWait.TabIndex = 1;
            this.PleaseWait.Text = "Loading Camera ... Please Wait";
            // 
            // Thumbnail1
            // 
            this.Thumbnail1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Thumbnail1.Location = new System.Drawing.Point(0, 576);
            this.Thumbnail1.Name = "Thumbnail1";
            this.Thumbnail1.Size = new System.Drawing.Size(88, 72);
            this.Thumbnail1.TabIndex = 2;
            this.Thumbnail1.TabStop = false;
            this.Thumbnail1.DoubleClick += new System.EventHandler(this.Thumbnail_DoubleClick);
            this.Thumbnail1.Click += new System.EventHandler(this.Thumbnail_DoubleClick);
            // 
            // Thumbnail2
            // 
            this.Thumbnail2.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Thumbnail2.Location = new System.Drawing.Point(88, 576);
            this.Thumbnail2.Name = "Thumbnail2";
            this.Thumbnail2.Size = new System.Drawing.Size(88, 72);
            this.Thumbnail2.TabIndex = 3;
            this.Thumbnail2.TabStop = false;
            this.Thumbnail2.DoubleClick += new System.EventHandler(this.Thumbnail_DoubleClick);
            this.Thumbnail2.Click += new System.EventHandler(this.Thumbnail_DoubleClick);
            // 
            // Thumbnail3
            // 
            this.Thumbnail3.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Thumbnail3.Location = new System.Drawing.Point(176, 576);
            this.Thumbnail3.Name = "Thumbnail3";
            this.Thumbnail3.Size = new System.Drawing.Size(88, 72);
            this.Thumbnail3.TabIndex = 4;
            this.Thumbnail3.TabStop = false;
            this.Thumbnail3.DoubleClick += new System.EventHandler(this.Thumbnail_DoubleClick);
            this.Thumbnail3.Click += new System.EventHandler(this.Thumbnail_DoubleClick);
            // 
            // Thumbnail4
            // 
            this.Thumbnail4.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Thumbnail4.Location = new System.Drawing.Point(264, 576);
            this.Thumbnail4.Name = "Thumbnail4";
            this.Thumbnail4.Size = new System.Drawing.Size(88, 72);
            this.Thumbnail4.TabIndex = 5;
            this.Thumbnail4.TabStop = false;
            this.Thumbnail4.DoubleClick += new System.EventHandler(this.Thumbnail_DoubleClick);
            this.Thumbnail4.Click += new System.EventHandler(this.Thumbnail_DoubleClick);
            // 
            // Thumbnail5
            // 
            this.Thumbnail5.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Thumbnail5.Location = new System.Drawing.Point(352, 576);
            this.Thumbnail5.Name = "Thumbnail5";
            this.Thumbnail5.Size = new System.Drawing.Size(88, 72);
            this.Thumbnail5.TabIndex = 6;
            this.Thumbnail5.TabStop = false;
            this.Thumbnail5.DoubleClick += new System.EventHandler(this.Thumbnail_DoubleClick);
            this.Thumbnail5.Click += new System.EventHandler(this.Thumbnail_DoubleClick);
            // 
            // Thumbnail6
            // 
            this.Thumbnail6.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Thumbnail6.Location = new System.Drawing.Point(440, 576);
            this.Thumbnail6.Name = "Thumbnail6";
            this.Thumbnail6.Size = new System.Drawing.Size(88, 72);
            this.Thumbnail6.TabIndex = 7;
            this.Thumbnail6.TabStop = false;
            this.Thumbnail6.DoubleClick += new System.EventHandler(this.Thumbnail_DoubleClick);
            this.Thumbnail6.Click += new System.EventHandler(this.Thumbnail_DoubleClick);
            // 
            // Thumbnail7
            // 
            this.Thumbnail7.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Thumbnail7.Location = new System.Drawing.Point(528, 576);
            this.Thumbnail7.Name = "Thumbnail7";
            this.Thumbnail7.Size = new System.Drawing.Size(88, 72);
            this.Thumbnail7.TabIndex = 8;
            this.Thumbnail7.TabStop = false;
            this.Thumbnail7.DoubleClick += new System.EventHandler(this.Thumbnail_DoubleClick);
            this.Thumbnail7.Click += new System.EventHandler(this.Thumbnail_DoubleClick);
            // 
            // Thumbnail8
            // 
            this.Thumbnail8.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Thumbnail8.Location = new System.Drawing.Point(616, 576);
            this.Thumbnail8.Name = "Thumbnail8";
            this.Thumbnail8.Size = new System.Drawing.Size(88, 72);
            this.Thumbnail8.TabIndex = 9;
            this.Thumbnail8.TabStop = false;
            this.Thumbnail8.DoubleClick += new System.EventHandler(this.Thumbnail_DoubleClick);
            this.Thumbnail8.Click += new System.EventHandler(this.Thumbnail_DoubleClick);
            // 
            // CloseTimer
            // 
            this.CloseTimer.Interval = 120000;
            this.CloseTimer.Tick += new System.EventHandler(this.CloseTimer_Tick);
            // 
            // Camera
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(704, 648);
            this.Controls.Add(this.Thumbnail1);
            this.Controls.Add(this.Thumbnail2);
            this.Controls.Add(this.PleaseWait);
            this.Controls.Add(this.Thumbnail3);
            this.Controls.Add(this.Thumbnail8);
            this.Controls.Add(this.Thumbnail5);
            this.Controls.Add(this.Thumbnail4);
            this.Controls.Add(this.Thumbnail6);
            this.Controls.Add(this.Thumbnail7);
            this.Controls.Add(this.cameraBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Camera";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Camera";
            this.Deactivate += new System.EventHandler(this.Camera_Deactivate);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Camera_FormClosed);
            this.DoubleClick += new System.EventHandler(this.Camera_DoubleClick);
            this.Activated += new System.EventHandler(this.Camera_Activated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Camera_FormClosing);
            this.Load += new System.EventHandler(this.Camera_Load);
            ((System.ComponentModel.ISupportInitialize)(this.cameraBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Thumbnail1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Thumbnail2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Thumbnail3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Thumbnail4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Thumbnail5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Thumbnail6)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Thumbnail7)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Thumbnail8)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// The setter acts only on a real change; it re-shows the wait label, which the first new
        /// frame hides again in mjpeg_ImageEvent.
        /// </summary>
        public string CurrentCamera {
            get {
                return show;
            }
            set {
                if (show != value) {
                    show = value;
                    hideMessage(false);
                    DisplayCamera(value);
                }
            }
        }

        private void Camera_Load(object sender, EventArgs e) {
            Location = where;
            DisplayCamera(show);
            DisplayThumbnails();
        }

        private void DisplayThumbnails() {
            // This is the process-wide cap on concurrent HTTP connections per host, and up to nine
            // streams (main plus eight thumbnails) may be open.
            ServicePointManager.DefaultConnectionLimit = 6;
            int tn = 0;
            foreach(CameraPort p in CameraPort.GetPorts()) {
                CameraPort p2 = p;                               // Use duplicate so we don't
                if(!p2.Display) continue;                       // mess up the real thing.
                if(tn == Thumbnails.Length) break;              // The strip has eight slots.
                // The camera already in the main view is replaced in its slot by
                // CameraPort.GetPort(8).
                if(p2 == cam) p2 = CameraPort.GetPort(8);
                // Only slots whose port name changed get a new stream, so repeated calls leave
                // unchanged thumbnails running; the slot index goes in as state so
                // mjpeg_ThumbEvent knows which box to fill.
                if(p2.Name != ThumbNames[tn]) {
                    if(ThumbMjpegs[tn] != null) ThumbMjpegs[tn].Stop();
                    Mjpeg mjpeg = new Mjpeg(p2.GetURL("176x144", 2), tn);
                    mjpeg.Credential = p2.Credential;
                    mjpeg.ImageEvent += new Mjpeg.ImageHandler(mjpeg_ThumbEvent);
                    ThumbMjpegs[tn] = mjpeg;
                    ThumbNames[tn] = p2.Name;
                    mjpeg.Start();
                }
                tn++;
            }
        }

        private void mjpeg_ThumbEvent(Bitmap bitmap, object state) {
            // Frames can arrive off the UI thread, so the call is re-posted through Invoke with
            // the same arguments.
            if(InvokeRequired) {
                this.Invoke(new Mjpeg.ImageHandler(mjpeg_ThumbEvent), bitmap, state);
                return;
            }
            int tn = (int)state;
            Image old = Thumbnails[tn].Image;
            // The new image is assigned before the old one is disposed, so the box never holds a
            // disposed image; the full-size frame is disposed because only the scaled copy is
            // kept.
            Thumbnails[tn].Image = bitmap.GetThumbnailImage(thumbSize.Width, thumbSize.Height, null, IntPtr.Zero);
            if(old != null) old.Dispose();
            bitmap.Dispose();
        }

        private void DisplayCamera(string which) {
            if(mjpeg != null) mjpeg.Stop();
            cam = CameraPort.GetPort(which);
            mjpeg = new Mjpeg(cam.GetURL());
            mjpeg.Credential = cam.Credential;
            mjpeg.ImageEvent += new Mjpeg.ImageHandler(mjpeg_ImageEvent);
            mjpeg.ExceptionEvent += new Mjpeg.ExceptionHandler(mjpeg_ExceptionEvent);
            mjpeg.Start();
            // Thumbnails are rebuilt because cam changed and the strip must exclude the new main
            // camera.
            DisplayThumbnails();
        }

        private void mjpeg_ExceptionEvent(SystemException ex, object state) {
            SystemException l;
            string s = "";
            // A null state marks the main stream, which is created without state.
            string cname = (state == null) ? "Main" : CameraPort.GetPort((int)state).Name;
            // Walks the inner-exception chain, one line per exception, with the name right-aligned
            // in ten characters.
            for(l = ex; l != null; l = (SystemException)l.InnerException) {
                s += String.Format("{0,10} {1}\n", cname, l.Message);
            }
            MessageBox.Show(s);
        }

        private void mjpeg_ImageEvent(Bitmap bitmap, object state) {
            if(InvokeRequired) {
                this.Invoke(new Mjpeg.ImageHandler(mjpeg_ImageEvent), bitmap, state);
                return;
            }
            // The first frame after a start or camera switch removes the loading label.
            if(PleaseWait.Visible) hideMessage(true);
            Image old = cameraBox.Image;
            cameraBox.Image = bitmap;
            if(old != null) old.Dispose();
        }

        private delegate void hide();

        /// <summary>
        /// Marshals to the UI thread when called from elsewhere; the label is shown or hidden
        /// directly otherwise.
        /// </summary>
        private void hideMessage(bool hide_it) {
            if(InvokeRequired) {
                if(hide_it) this.Invoke(new hide(PleaseWait.Hide));
                else this.Invoke(new hide(PleaseWait.Show));
            } else {
                if(hide_it) PleaseWait.Hide();
                else PleaseWait.Show();
            }
        }


        private void Camera_FormClosed(object sender, FormClosedEventArgs e) {
            if(set_button != null) set_button();
        }

        /// <summary>
        /// Stops all streams before the form goes away, so no callback tries to Invoke on a closed
        /// form.
        /// </summary>
        private void Camera_FormClosing(object sender, FormClosingEventArgs e) {
            if(mjpeg != null) mjpeg.Stop();
            foreach(Mjpeg tn_mjpeg in ThumbMjpegs) {
                if(tn_mjpeg != null) tn_mjpeg.Stop();
            }
        }

        /// <summary>
        /// Wired to both Click and DoubleClick; the sender is matched by reference to find its
        /// slot.
        /// </summary>
        private void Thumbnail_DoubleClick(object sender, EventArgs e) {
            for(int i = 0; i < Thumbnails.Length; i++) {
                if(sender == Thumbnails[i]) {
                    CurrentCamera = ThumbNames[i];
                    return;
                }
            }
        }

        private void CloseTimer_Tick(object sender, EventArgs e) {
            Close();
        }

        private void Camera_Activated(object sender, EventArgs e) {
            CloseTimer.Stop();
        }

        private void Camera_Deactivate(object sender, EventArgs e) {
            CloseTimer.Start();
        }

        /// <summary>
        /// Moves the form back to the position given at construction.
        /// </summary>
        private void Camera_DoubleClick(object sender, EventArgs e) {
            Location = where;
        }

    }
}
