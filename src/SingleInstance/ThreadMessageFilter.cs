/*
 * Brings an owner form back into view when a WM_SHOWWINDOW message with no window handle reaches
 * the thread's message loop, once this filter is registered as an application message filter.
 */
using System;
using System.Windows.Forms;
using System.Security.Permissions;

namespace SingleInstance
{
    public class ThreadMessageFilter : IMessageFilter
    {
        private const int WM_SHOWWINDOW = 0x0018;

        Form owner;

        public ThreadMessageFilter(Form owner)
        {
            this.owner = owner;
        }

        #region IMessageFilter Members
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
        bool IMessageFilter.PreFilterMessage(ref System.Windows.Forms.Message m)
        {
            // A zero handle marks a thread message that is not addressed to any window.
            if (m.HWnd == IntPtr.Zero && m.Msg == WM_SHOWWINDOW)
            {
                try
                {
                    owner.Show();
                    if (owner.WindowState == FormWindowState.Minimized)
                        owner.WindowState = FormWindowState.Normal;
                    // Returning true consumes the message. If showing the form throws, the empty
                    // catch falls through to false.
                    return true;
                }
                catch
                {
                }
            }
            return false;
        }
        #endregion
    }
}
