using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SingleInstance
{
    /// <summary>
    /// Holds a lock file named after the program in the temp folder while the first copy runs.
    /// Its first byte is locked; the holder writes its thread id after that byte, so a later
    /// copy can post that thread a message.
    /// </summary>
    public class ProcessLock : IDisposable
    {
        private const int WM_SHOWWINDOW = 0x0018;

        [DllImport("user32", SetLastError = true)]
        static extern bool PostThreadMessage(uint idThread, uint Msg, IntPtr wParam, IntPtr lParam);

        FileStream file;
        bool alreadyExists;

        public ProcessLock(string name)
        {
            file = new FileStream(Path.Combine(Path.GetTempPath(), name + ".lock"),
                FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            try
            {
                file.Lock(0, 1);
            }
            catch (IOException)
            {
                alreadyExists = true;
                return;
            }
#pragma warning disable 618
            // PostThreadMessage needs the operating system's id of the thread, not the managed one.
            byte[] id = BitConverter.GetBytes(AppDomain.GetCurrentThreadId());
#pragma warning restore 618
            file.Position = 1;
            file.Write(id, 0, id.Length);
            file.Flush();
        }

        public bool AlreadyExists
        {
            get { return alreadyExists; }
        }

        public void SetForeground()
        {
            byte[] id = new byte[4];
            file.Position = 1;
            if (file.Read(id, 0, id.Length) == id.Length)
                PostThreadMessage(BitConverter.ToUInt32(id, 0), WM_SHOWWINDOW, IntPtr.Zero, IntPtr.Zero);
        }

        public void Dispose()
        {
            if (file == null)
                return;
            if (!alreadyExists)
                file.Unlock(0, 1);
            file.Close();
            file = null;
        }
    }
}
