/*
 * Holds a fixed static table of camera feeds and builds each feed's stream address from one of two
 * URL templates. GetURL picks how to fill the template based on which template the port was
 * created with. Callers reach ports by position or by short name. The resolution and frame rate
 * stored on a port are the ones from its most recent GetURL call.
 */
using System;
using System.Net;
using System.Windows.Forms;

namespace x10status
{
    class CameraPort
    {
        /// <summary>
        /// Placeholders are host, camera number, resolution and frame rate.
        /// </summary>
        const string url = "http://{0}.cameras.example/mjpg/video.mjpg?camera={1}&resolution={2}&fps={3}";
        /// <summary>
        /// Has no frame-rate placeholder, so any fps passed with this template is dropped.
        /// </summary>
        const string oldurl = "http://{0}.cameras.example/axis-cgi/mjpg/video.cgi?camera={1}&resolution={2}";

        string name;
        string description;
        string host;
        int cam;
        /// <summary>
        /// Reflects the last GetURL call. Until one is made, it holds this default.
        /// </summary>
        string resolution = "4CIF";
        int fps = 0;
        bool display;
        /// <summary>
        /// Stays null for ports built with the six-argument constructor.
        /// </summary>
        NetworkCredential credential = null;
        string urlFormat;

        CameraPort(string name, string description, string host, int cam, bool display, string urlFormat)
        {
            this.name = name;
            this.description = description;
            this.host = host;
            this.cam = cam;
            this.display = display;
            this.urlFormat = urlFormat;
        }

        /// <summary>
        /// Chains to the basic constructor, then attaches a credential built from the given user
        /// name and password.
        /// </summary>
        CameraPort(string name, string description, string host, int cam, bool display, string urlFormat, string username, string password)
            : this(name, description, host, cam, display, urlFormat)
        {
            credential = new NetworkCredential(username, password);
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
        }

        public string Resolution
        {
            get
            {
                return resolution;
            }

            set
            {
                resolution = value;
            }
        }

        public NetworkCredential Credential
        {
            get
            {
                return credential;
            }

            set
            {
                credential = value;
            }
        }

        public static int Count
        {
            get
            {
                // Counts the static table, so it is the valid upper bound (exclusive) for
                // GetPort(int).
                return Ports.Length;
            }
        }

        public bool Display
        {
            get
            {
                return display;
            }
        }

        //         D1  (704x480 (NTSC) or 704x576 (PAL))
        //         4CIF  (704x480 (NTSC) or 704x576 (PAL))
        //         QCIF  (176x120 (NTSC) or 176x144 (PAL))
        //         CIF  (352x240 (NTSC) or 352x288 (PAL))
        //         2CIF  (704x240 (NTSC) or 704x288 (PAL))

        public Uri GetURL()
        {
            return GetURL("4CIF");
        }

        public Uri GetURL(string resolution)
        {
            return GetURL(resolution, 0);
        }

        /// <summary>
        /// Stores the requested values on the port before building the URL. The string comparison
        /// is by value, so an equal template counts as the old one.
        /// </summary>
        public Uri GetURL(string resolution, int fps)
        {
            this.resolution = resolution;
            this.fps = fps;
            if (urlFormat == oldurl)
            {
                // With the old template, "4CIF" is rewritten to an explicit size. Other resolution
                // strings pass through as given.
                if (resolution == "4CIF")
                    resolution = "704x576";

                return new Uri(String.Format(urlFormat, host, cam, resolution));
            }
            else
            {
                string url = urlFormat;
                // Any resolution other than "4CIF" also turns off the overlays. For example,
                // ("CIF", 5) fills host, camera, "CIF" and 5, then appends
                // "&clock=0&date=0&text=0". GetURL() gives "4CIF" with fps 0 and no suffix.
                if (resolution != "4CIF")
                    url += "&clock=0&date=0&text=0";

                return new Uri(String.Format(url, host, cam, resolution, fps));
            }
        }

        static public CameraPort[] GetPorts()
        {
            // The array is cloned, so callers can reorder or replace entries in the copy without
            // touching the table. The CameraPort objects themselves are shared.
            return (CameraPort[])(Ports.Clone());
        }

        static public CameraPort GetPort(int index)
        {
            // An index outside 0..Count-1 throws IndexOutOfRangeException.
            return Ports[index];
        }

        static public CameraPort GetPort(string key)
        {
            // Linear, case-sensitive match on the short name. The first entry that matches wins.
            foreach (CameraPort p in Ports)
            {
                if (p.name == key)
                    return p;
            }
            throw new ArgumentOutOfRangeException(key + " not found.");
        }

        /// <summary>
        /// Array order sets the indexes for GetPort(int). Ports with display false remain listed
        /// and reachable.
        /// </summary>
        static CameraPort[] Ports =
        {
            new CameraPort("front", "Front Gate", "axis2", 1, true, url, "CAMERA_USER", "CAMERA_PASSWORD"),
            new CameraPort("rear", "Rear Gate", "axis1", 1, true, url, "CAMERA_USER", "CAMERA_PASSWORD"),
            new CameraPort("rdrive", "Rear Drive", "axis1", 2, true, url, "CAMERA_USER", "CAMERA_PASSWORD"),
            new CameraPort("garage","Garage and Back", "axis1", 4, true, url, "CAMERA_USER", "CAMERA_PASSWORD"),
            new CameraPort("pool","Pool Area", "axis1", 3, true, url, "CAMERA_USER", "CAMERA_PASSWORD"),
            new CameraPort("bdoor", "Back Door", "camera-7", 1, true, url),
            new CameraPort("balcony", "Main Balcony", "axis2", 4, true, url, "CAMERA_USER", "CAMERA_PASSWORD"),
            new CameraPort("bath", "Top Balcony", "axis2", 3, false, url, "CAMERA_USER", "CAMERA_PASSWORD"),
            new CameraPort("fdoor", "Front Door", "camera-server", 2, false, oldurl),
            new CameraPort("fpath", "Front Path", "axis2", 2, true, url, "CAMERA_USER", "CAMERA_PASSWORD"),
       };
    }
}
