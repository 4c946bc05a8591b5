/*
 * Carries the Netioms parsed from one status datagram to McastStatus.OnData handlers, which
 * receive null as the sender.
 */
using System;

namespace MayBE.x10status.StatusLib
{
    public delegate void StatusEventHandler(object sender, StatusEventArgs e);

    /// <summary>
    /// The Netioms of one status datagram.
    /// </summary>
    public class StatusEventArgs : EventArgs
    {
        private NetiomStatus[] netioms;

        public StatusEventArgs(NetiomStatus[] netioms)
        {
            this.netioms = netioms;
        }

        public NetiomStatus[] Netioms
        {
            get { return netioms; }
        }
    }
}
