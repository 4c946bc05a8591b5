/*
 * Tests the Camera window against a camera server on localhost, and tests Mjpeg directly. The
 * first test waits until the main box and all eight thumbnails have an image, then until every one
 * has changed, so each stream is delivering frames; it then clicks a thumbnail. Play drives one
 * Mjpeg until a given number of events arrive, stops it, and checks that nothing more comes within
 * a second. The cases cover frames with a good credential, a wrong password, and a refused
 * connection; the last two each give one WebException.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MayBE.Utilities.Mjpeg;
using Xunit;

namespace x10status.Tests
{
    /// <summary>
    /// Sharing the Cameras collection with StartTests keeps xUnit from running these tests at the
    /// same time as those.
    /// </summary>
    [Collection("Cameras")]
    public class CameraTests
    {
        [Fact]
        public void CameraShowsItsStreamAndThumbnailsAndSwitchesOnAClick()
        {
            bool closed = false;
            // As under a debugger on Windows, a control touched off its own thread throws, and that
            // ends the stream that touched it.
            Control.CheckForIllegalCrossThreadCalls = true;
            Camera camera = new Camera("front", () => closed = true, new Point(10, 10));
            camera.Show();
            PictureBox main = (PictureBox)camera.Controls["cameraBox"];
            Control wait = camera.Controls["PleaseWait"];
            Assert.True(Ui.PumpUntil(() => main.Image != null && !wait.Visible));
            PictureBox[] thumbnails = Enumerable.Range(1, 8).Select(i => (PictureBox)camera.Controls["Thumbnail" + i]).ToArray();
            Assert.True(Ui.PumpUntil(() => thumbnails.All(t => t.Image != null)));
            PictureBox[] boxes = thumbnails.Concat(new[] { main }).ToArray();
            Image[] shown = boxes.Select(box => box.Image).ToArray();
            // Compares by reference: each box must have been given a new Image since the snapshot.
            Assert.True(Ui.PumpUntil(() => boxes.Select((box, i) => box.Image != shown[i]).All(changed => changed)));

            // The second slot holds the second camera marked Display, "rear".
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(thumbnails[1], new object[] { EventArgs.Empty });
            Assert.Equal("rear", camera.CurrentCamera);
            camera.Close();
            Assert.True(closed);
            Control.CheckForIllegalCrossThreadCalls = false;
        }

        /// <summary>
        /// Streams url with the state "slot" until it has raised so many events, and says what it
        /// raised; nothing more may come after Stop.
        /// </summary>
        static string Play(string url, NetworkCredential credential, int events)
        {
            string raised = "";
            Mjpeg mjpeg = new Mjpeg(new Uri(url), "slot");
            mjpeg.Credential = credential;
            mjpeg.ImageEvent += (bitmap, state) => raised += "frame " + bitmap.Size + " " + state + "\n";
            mjpeg.ExceptionEvent += (ex, state) => raised += ex.GetType().Name + " " + state + "\n";
            mjpeg.Start();
            Assert.True(Ui.PumpUntil(() => raised.Count(c => c == '\n') >= events));
            // This wait lets any extra event arrive before Stop, so a second exception would show
            // up in the result.
            Thread.Sleep(500);
            mjpeg.Stop();
            string stopped = raised;
            Thread.Sleep(1000);
            Assert.Equal(stopped, raised);
            return raised;
        }

        [Fact]
        public void MjpegRaisesEachFrameOnceTheCredentialPasses()
        {
            string raised = Play("http://localhost/mjpg/video.mjpg?camera=2&resolution=QCIF&fps=5",
                new NetworkCredential("CAMERA_USER", "CAMERA_PASSWORD"), 3);
            Assert.All(raised.TrimEnd('\n').Split('\n'), frame => Assert.Equal("frame {Width=176, Height=144} slot", frame));
        }

        [Theory]
        [InlineData("http://localhost/mjpg/video.mjpg?camera=2&resolution=QCIF&fps=5", "WRONG")]
        [InlineData("http://127.0.0.1:1/mjpg/video.mjpg", null)]
        public void MjpegRaisesOneExceptionWhenTheStreamFails(string url, string password)
        {
            // A 401 for the wrong password and a refused connection to port 1 on the loopback both
            // surface from GetResponse as WebException.
            Assert.Equal("WebException slot\n", Play(url, password == null ? null : new NetworkCredential("CAMERA_USER", password), 1));
        }
    }
}
