using System;

namespace MayBE.x10status.StatusLib
{
    /// <summary>
    /// A Netiom I/O module of the status and the time it was last seen.
    /// </summary>
    public class NetiomStatus
    {
        private string name;
        private string location;
        private DateTime lastSeen;

        public NetiomStatus(string name, string location, DateTime lastSeen)
        {
            this.name = name;
            this.location = location;
            this.lastSeen = lastSeen;
        }

        /// <summary>
        /// True when the module was last seen more than a minute ago.
        /// </summary>
        public bool Lagged
        {
            get { return DateTime.Now - lastSeen > TimeSpan.FromMinutes(1); }
        }

        /// <summary>
        /// The cells of a Netioms row: name, location, last seen as HH:mm:ss.
        /// </summary>
        public string[] ToArray()
        {
            return new string[] { name, location, lastSeen.ToString("HH:mm:ss") };
        }
    }
}
