/*
 * Tests the main window's Camera button, the single-instance lock across two processes, and
 * ThreadMessageFilter's handling of the show-window thread message. The lock test waits for the
 * first process to write its lock file. It then checks that a second start prints its message and
 * exits with 0 while the first keeps running. After killing the first process, it checks that a
 * new lock can be taken.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SingleInstance;
using Xunit;

namespace x10status.Tests
{
    [Collection("Cameras")]
    public class StartTests
    {
        [Fact]
        public void CameraButtonOpensACameraAndWaitsForItToClose()
        {
            using (X10_Status main = new X10_Status())
            {
                main.Show();
                Button camera = (Button)main.Controls["CameraButton"];
                camera.PerformClick();
                Form opened = Application.OpenForms.OfType<Camera>().Single();
                Assert.False(camera.Enabled);
                opened.Close();
                Assert.True(camera.Enabled);
            }
        }

        [Fact]
        public void ASecondStartExitsOnTheLockUntilTheFirstHasExited()
        {
            string lockFile = Path.Combine(Path.GetTempPath(), "x10status.lock");
            File.Delete(lockFile);
            Process first = Ui.Start("x10status.exe", "");
            try
            {
                // The holder writes its thread id after the locked byte.
                Assert.True(Ui.PumpUntil(() => File.Exists(lockFile) && new FileInfo(lockFile).Length >= 5));
                Process second = Ui.Start("x10status.exe", "");
                Assert.True(second.WaitForExit(15000));
                Assert.Equal("Exiting on Process Lock", second.StandardOutput.ReadToEnd().Trim());
                Assert.Equal(0, second.ExitCode);
                Assert.False(first.HasExited);
            }
            finally
            {
                first.Kill();
                first.WaitForExit();
            }
            // The lock ends with the killed process, so a new holder gets it at once.
            using (ProcessLock again = new ProcessLock("x10status"))
            {
                Assert.False(again.AlreadyExists);
            }
        }

        [Fact]
        public void ShowWindowThreadMessageShowsAndRestoresTheForm()
        {
            using (Form form = new Form())
            {
                IMessageFilter filter = new ThreadMessageFilter(form);
                form.WindowState = FormWindowState.Minimized;
                // 0x0018 is the WM_SHOWWINDOW that ProcessLock posts; a zero window handle makes
                // it a thread message.
                Message show = Message.Create(IntPtr.Zero, 0x0018, IntPtr.Zero, IntPtr.Zero);
                Assert.True(filter.PreFilterMessage(ref show));
                Assert.True(form.Visible);
                Assert.Equal(FormWindowState.Normal, form.WindowState);

                // Only a message with no window and that number is handled; one sent to a window,
                // or one with another number, is passed on.
                Message toWindow = Message.Create(form.Handle, 0x0018, IntPtr.Zero, IntPtr.Zero);
                Message other = Message.Create(IntPtr.Zero, 0x0010, IntPtr.Zero, IntPtr.Zero);
                Assert.False(filter.PreFilterMessage(ref toWindow));
                Assert.False(filter.PreFilterMessage(ref other));
            }
        }
    }
}
