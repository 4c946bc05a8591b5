using System;

namespace MayBE.x10status.StatusLib
{
    /// <summary>
    /// A room of the status, and whether it is occupied.
    /// </summary>
    public class StatItem
    {
        private string name;
        private bool on;

        public StatItem(string name, bool on)
        {
            this.name = name;
            this.on = on;
        }

        public string Name
        {
            get { return name; }
        }

        public bool On
        {
            get { return on; }
        }
    }
}
