/*
 * Fetches one HTTP response from the URI on a background thread and splits its body into parts.
 * Each part is read as header lines up to a blank line, then exactly Content-Length bytes that are
 * decoded into a Bitmap. Credential is read once, when the thread starts, so it should be set
 * before Start. Stop and the reader thread share the volatile stopped flag and the request field.
 * This lets Stop abort a request that is blocked in GetResponse or in a read. Both events are
 * raised on the reader thread, not on the thread that called Start.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace MayBE.Utilities.Mjpeg
{
    /// <summary>
    /// Reads an MJPEG stream (HTTP multipart/x-mixed-replace of JPEG parts) on a background
    /// thread and raises ImageEvent for each frame, ExceptionEvent once when the stream fails.
    /// </summary>
    public class Mjpeg
    {
        public delegate void ImageHandler(Bitmap bitmap, object state);
        public delegate void ExceptionHandler(SystemException ex, object state);

        public event ImageHandler ImageEvent;
        public event ExceptionHandler ExceptionEvent;

        private Uri uri;
        private object state;
        private NetworkCredential credential = null;
        private HttpWebRequest request = null;
        private volatile bool stopped = false;

        public Mjpeg(Uri uri) : this(uri, null)
        {
        }

        public Mjpeg(Uri uri, object state)
        {
            this.uri = uri;
            this.state = state;
        }

        public NetworkCredential Credential
        {
            get { return credential; }
            set { credential = value; }
        }

        public void Start()
        {
            // Background, so a stream that is still running does not keep the process alive.
            Thread reader = new Thread(Read);
            reader.IsBackground = true;
            reader.Start();
        }

        /// <summary>
        /// Ends the stream; its thread ends with it, and nothing is raised after this.
        /// </summary>
        public void Stop()
        {
            // This is set before Abort so that, when Abort makes Read throw, the catch already
            // sees stopped and raises nothing.
            stopped = true;
            HttpWebRequest r = request;
            if (r != null)
                r.Abort();
        }

        private void Read()
        {
            try
            {
                request = (HttpWebRequest)WebRequest.Create(uri);
                request.Credentials = credential;
                // Stop may have run before request was assigned, when it had nothing to abort;
                // this check keeps the thread from connecting anyway.
                if (stopped)
                    return;
                using (WebResponse response = request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    while (!stopped)
                    {
                        // Each part: its headers up to a blank line, then Content-Length bytes of JPEG.
                        int length = -1;
                        string line;
                        // Blank lines are skipped until a Content-Length is found, which reads
                        // past the CRLF that ends the previous part and past the boundary line.
                        // For example, "", "--frame", "Content-Type: image/jpeg", "Content-Length:
                        // 1234", "" gives length 1234.
                        while ((line = ReadLine(stream)) != "" || length < 0)
                        {
                            // Substring(15) skips the 15 characters of "Content-Length:". A value
                            // that int.Parse cannot read throws FormatException, which the catch
                            // below handles.
                            if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                                length = int.Parse(line.Substring(15).Trim());
                        }
                        byte[] jpeg = new byte[length];
                        // Stream.Read may return fewer bytes than asked, so this loops until the
                        // part is whole; a return of 0 means the stream ended mid-frame.
                        for (int n = 0, got; n < length; n += got)
                        {
                            if ((got = stream.Read(jpeg, n, length - n)) == 0)
                                throw new EndOfStreamException("The camera stream ended.");
                        }
                        // Bytes that are not an image make this throw, which ends the stream. The
                        // handler receives the bitmap, and it is not disposed here.
                        Bitmap bitmap = new Bitmap(new MemoryStream(jpeg));
                        ImageHandler handler = ImageEvent;
                        if (!stopped && handler != null)
                            handler(bitmap, state);
                    }
                }
            }
            catch (SystemException ex)
            {
                // This catch ends the thread, so ExceptionEvent fires at most once per Start.
                ExceptionHandler handler = ExceptionEvent;
                if (!stopped && handler != null)
                    handler(ex, state);
            }
        }

        private static string ReadLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            int c;
            // Reads byte by byte so that no bytes of the following JPEG are buffered away. Each
            // byte becomes one char, so only ASCII headers come through as sent.
            while ((c = stream.ReadByte()) != '\n')
            {
                if (c < 0)
                    throw new EndOfStreamException("The camera stream ended.");
                // Dropping CR lets both CRLF and bare LF line endings work.
                if (c != '\r')
                    line.Append((char)c);
            }
            return line.ToString();
        }
    }
}
