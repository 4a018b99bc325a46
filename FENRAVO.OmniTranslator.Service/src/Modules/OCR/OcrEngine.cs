/*
 * Recognizes text in a screen region by handing it to an external OCR tool through files.
 * RecognizeTextAsync runs the steps on a thread-pool task: CreateRequestAndSaveImage captures the
 * region and saves it as a PNG in the temp folder, WriteRequest stores an OcrRequest as JSON,
 * RunOcrServer starts the tool with the request path and waits a bounded time, and ReadOcrResponse
 * loads the OcrResponse the tool wrote; Clean runs last on every path. Capture first copies the
 * window's own device context, falls back to a screen copy when that image is all black, and falls
 * back to a whole-window screen copy when no bitmap comes back. The temp paths and the tool
 * process sit in instance fields between steps, and Clean resets them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using FENRAVO.Common;
using FENRAVO.SerilogAbstraction;

namespace FENRAVO.OmniTranslator.Service.Modules.OCR
{

    /// <summary>
    /// A point in the saved image's coordinates, as GetPointsInRectangle returns them, in the form
    /// written to the request file.
    /// </summary>
    public struct OcrPoint { public int X { get; set; } public int Y { get; set; } }
    /// <summary>
    /// Serialized to the request file the tool reads; ResponseFileName tells the tool where to
    /// write its answer, which ReadOcrResponse then loads.
    /// </summary>
    public class OcrRequest
    {
        public string ImageFileName { get; set; }
        public string RelatedText { get; set; }
        public OcrPoint[] Points { get; set; }
        public string SourceLanguage { get; set; }
        public string ResponseFileName { get; set; }
    }

    /// <summary>
    /// Deserialized from the tool's response file; RecognizeTextAsync uses Text and only the first
    /// entry of TextBoudingBox, which is in image coordinates.
    /// </summary>
    public class OcrResponse
    {
        public string FontName { get; set; }
        public int FontSize { get; set; }
        public string FontColor { get; set; }        // format Hexa (eg. FFFF00F4)
        public string BackgroundColor { get; set; }  //format Hexa (eg. FFFF00F4)
        public System.Drawing.Rectangle[] TextBoudingBox { get; set; }
        public string Text { get; set; }
        public double Confidence { get; set; }
    }

    public class OcrEngine : IOcrManager
    {
        #region -- Private fields --

        private readonly bool mDebugMode;
        /// <summary>
        /// Argument template for the tool; RunOcrServer replaces "[request]" in it with the request
        /// file path.
        /// </summary>
        private readonly string mParameter;
        private readonly string mTempLocation;
        private readonly string mToolPath;
        /// <summary>
        /// Prefix of the three temp file names, so engines built with different base names use
        /// separate files.
        /// </summary>
        private readonly string mBaseName;
        /// <summary>
        /// Set while the tool runs and kept when the tool outlives the wait, so that Clean can kill
        /// it.
        /// </summary>
        private Process mExeProcess;
        /// <summary>
        /// These three paths are set by CreateRequestAndSaveImage and set back to null by Clean.
        /// </summary>
        private string mImageFileName;
        private string mRequestFileName;
        private string mResponseFileName;

        #endregion

        #region -- Private static methods --

        private class User32
        {
            [DllImport("user32.dll")]
            public static extern IntPtr WindowFromPoint(int xPoint, int yPoint);

            [DllImport("user32.dll")]
            public static extern IntPtr GetWindowDC(IntPtr hWnd);

            [DllImport("user32.dll")]
            public static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDC);

            [DllImport("user32.dll")]
            public static extern IntPtr GetWindowRect(IntPtr hWnd, ref RECT rect);

            [DllImport("user32.dll")]
            public static extern bool HideCaret(IntPtr hwnd);

            [DllImport("user32.dll")] public static extern bool ShowCaret(IntPtr hWnd);

            /// <summary>
            /// Four ints in the order GetWindowRect fills them, in screen coordinates, so right
            /// minus left is the window width.
            /// </summary>
            public struct RECT
            {
                public readonly int left;
                public readonly int top;
                public readonly int right;
                public readonly int bottom;
            }
        }

        private class GDI32
        {
            public const int SRCCOPY = 0x00CC0020; // BitBlt Dest=Source

            [DllImport("gdi32.dll")]
            public static extern bool BitBlt(IntPtr hObject, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hObjectSource, int nXSrc, int nYSrc, int dwRop);

            [DllImport("gdi32.dll")]
            public static extern IntPtr CreateCompatibleBitmap(IntPtr hDC, int nWidth, int nHeight);

            [DllImport("gdi32.dll")]
            public static extern IntPtr CreateCompatibleDC(IntPtr hDC);

            [DllImport("gdi32.dll")]
            public static extern bool DeleteDC(IntPtr hDC);

            [DllImport("gdi32.dll")]
            public static extern bool DeleteObject(IntPtr hObject);

            [DllImport("gdi32.dll")]
            public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);
        }

        /// <summary>
        /// Shifts screen points into coordinates relative to the bound's top-left and drops those
        /// outside. With a bound at (100, 200) sized 50×40, point (120, 230) becomes (20, 30), and
        /// point (90, 210) is dropped because x is −10. A point exactly on the right or bottom edge
        /// is kept. A zero-width or zero-height bound gives no points.
        /// </summary>
        private static IEnumerable<Point> GetPointsInRectangle(Rectangle bound, IEnumerable<Point> lastPoints)
        {
            List<Point> pointsInRectangle = new List<Point>();

            if (bound.Width == 0 || bound.Height == 0)
            {
                return pointsInRectangle.ToArray();
            }

            foreach (Point p in lastPoints)
            {
                int x = p.X - bound.X;
                int y = p.Y - bound.Y;

                if (x < 0 || y < 0 || x > bound.Width || y > bound.Height)
                {
                    continue;
                }

                pointsInRectangle.Add(new Point(x, y));
            }

            return pointsInRectangle;
        }

        /// <summary>
        /// Copies the whole window under position straight from the screen and overwrites bound
        /// with that window's rectangle, so later point conversion and the drawn cue use the
        /// window's origin. Returns null when no window is found. A zero-size window makes the
        /// Bitmap constructor throw, which GetOcrScreenshot catches.
        /// </summary>
        public Bitmap CaptureApplication(Point position, ref Rectangle bound)
        {
            IntPtr hwnd = User32.WindowFromPoint(position.X, position.Y);

            if (hwnd == IntPtr.Zero)
            {
                Logger.Debug("GetWindowsScreenPortion, hwnd is IntPtr.Zero");
                return null;
            }

            User32.RECT rc = new User32.RECT();
            User32.GetWindowRect(hwnd, ref rc);

            int width = rc.right - rc.left;
            int height = rc.bottom - rc.top;

            var bmp = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.CopyFromScreen(rc.left, rc.top, 0, 0, new Size(width, height),
                    CopyPixelOperation.SourceCopy);
            }

            bound.X = rc.left;
            bound.Y = rc.top;
            bound.Width = width;
            bound.Height = height;

            return bmp;
        }
        /// <summary>
        /// Finds the window at the bound's top-left corner, copies that window's device context
        /// into a bitmap and crops the bound out of it, with the caret hidden during the copy. An
        /// all-black copy is replaced by a direct screen copy of the bound. Returns null for a
        /// zero-size bound, when no window is found, or when a step throws before a bitmap is
        /// assigned.
        /// </summary>
        private static Bitmap GetWindowsScreenPortion(Rectangle boundingRect)
        {
            if (boundingRect.Width == 0 || boundingRect.Height == 0)
            {
                return null;
            }

            Bitmap bmp = null;
            IntPtr hwnd = IntPtr.Zero, hdcSrc = IntPtr.Zero, hdcDest = IntPtr.Zero, hBitmap = IntPtr.Zero, hOld = IntPtr.Zero;
            bool isCaretHide = false;
            Bitmap imageWithCaret = null;

            try
            {
                hwnd = User32.WindowFromPoint(boundingRect.X, boundingRect.Y);

                if (hwnd == IntPtr.Zero)
                {
                    Logger.Debug("GetWindowsScreenPortion, hwnd is IntPtr.Zero");
                    return null;
                }

                // Hide caret if needed
                isCaretHide = User32.HideCaret(hwnd);

                // GetWindowDC covers the whole window including its frame, which is why the copy
                // below starts at 0,0 and uses the size from GetWindowRect.
                hdcSrc = User32.GetWindowDC(hwnd);

                User32.RECT rc = new User32.RECT();
                User32.GetWindowRect(hwnd, ref rc);

                int w = rc.right - rc.left;
                int h = rc.bottom - rc.top;
                hdcDest = GDI32.CreateCompatibleDC(hdcSrc);
                hBitmap = GDI32.CreateCompatibleBitmap(hdcSrc, w, h);
                hOld = GDI32.SelectObject(hdcDest, hBitmap);

                GDI32.SelectObject(hdcSrc, hBitmap);

                GDI32.BitBlt(hdcDest, 0, 0, w, h, hdcSrc, 0, 0, GDI32.SRCCOPY);
                imageWithCaret = Image.FromHbitmap(hBitmap);

                if (IsDark(imageWithCaret))
                {
                    Logger.Debug("The picture is black, hwnd is IntPtr.Zero");

                    bmp = GetScreenshotPortion(boundingRect);
                }
                else
                {
                    // Offset of the bound inside the window image. For a window at (300, 100) and
                    // a bound at (350, 180) sized 200×50, the crop starts at (50, 80).
                    int x = Math.Abs(boundingRect.Left - rc.left);
                    int y = Math.Abs(boundingRect.Top - rc.top);
                    int width = boundingRect.Width;

                    // Keeps the crop inside the window image. With a window 220 wide, 50 + 200
                    // exceeds 220, so width becomes 170. Height is clamped the same way.
                    if (width + x > imageWithCaret.Width)
                    {
                        width = imageWithCaret.Width - x;
                    }

                    int height = boundingRect.Height;

                    if (height + y > imageWithCaret.Height)
                    {
                        height = imageWithCaret.Height - y;
                    }

                    // Clone copies the region into its own bitmap, so imageWithCaret can be
                    // disposed in finally while bmp is returned.
                    bmp = imageWithCaret.Clone(new Rectangle(x, y, width, height),
                        System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                }
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, "GetWindowsScreenPortion, with parameter {@boundingRect}", boundingRect);
            }
            finally
            {
                // Cleanup and caret restore run on every path: the bitmap is selected out of the
                // memory DC and both DCs are let go before the bitmap is deleted.
                imageWithCaret?.Dispose();
                if (hdcDest != IntPtr.Zero)
                {
                    GDI32.SelectObject(hdcDest, hOld);
                    GDI32.DeleteDC(hdcDest);
                }
                if (hdcSrc != IntPtr.Zero)
                {
                    User32.ReleaseDC(hwnd, hdcSrc);
                }
                if (hBitmap != IntPtr.Zero)
                {
                    GDI32.DeleteObject(hBitmap);
                }

                if (isCaretHide)
                {
                    User32.ShowCaret(hwnd);
                }
            }

            return bmp;
        }

        /// <summary>
        /// Copies the bound straight from the screen into a 24-bit bitmap. If the copy throws, the
        /// blank bitmap is still returned, not null.
        /// </summary>
        private static Bitmap GetScreenshotPortion(Rectangle boundingRect)
        {
            if (boundingRect.Width == 0 || boundingRect.Height == 0)
            {
                return null;
            }

            var bmp = new Bitmap(boundingRect.Width, boundingRect.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            try
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.CopyFromScreen(boundingRect.X, boundingRect.Y, 0, 0, bmp.Size, CopyPixelOperation.SourceCopy);
                }
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, "GetScreenshotPortion, with parameter {@boundingRect}", boundingRect);
            }

            return bmp;
        }

        /// <summary>
        /// Returns true when every pixel has zero red, green and blue, and stops at the first pixel
        /// that is not black. A zero-size bitmap, or a failure while locking or copying, also
        /// counts as dark, which sends GetWindowsScreenPortion to the screen copy.
        /// </summary>
        private static bool IsDark(Bitmap bmp)
        {
            if (bmp.Width == 0 || bmp.Height == 0)
            {
                return true;
            }

            try
            {
                // Locking as 32-bit ARGB gives four bytes per pixel in blue, green, red, alpha
                // order, whatever the bitmap's own format; the loop's step of 4 and its offsets
                // rely on this.
                System.Drawing.Imaging.BitmapData data =
                    bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height),
                        System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                var bytes = new byte[data.Height * data.Stride];

                // The bytes are copied out before UnlockBits because Scan0 is valid only while the
                // bits are locked.
                Marshal.Copy(data.Scan0, bytes, 0, data.Height * data.Stride);

                bmp.UnlockBits(data);
                // Loop through every 4th byte, because we don't need alpha values
                for (var i = 0; i < bytes.Length; i += 4)
                {
                    int red = bytes[i + 2];
                    int green = bytes[i + 1];
                    int blue = bytes[i + 0];
                    if (red + green + blue > 0)
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, "IsDark, with parameter {@bmp}, potentialy bmp is use by an other thread", bmp);
            }

            return true;
        }

        #endregion

        #region -- Constructor --

        /// <summary>
        /// Creates the temp folder if it does not exist; an exception from CreateDirectory reaches
        /// the caller.
        /// </summary>
        public OcrEngine(string toolPath, string tempLocation, string parameter, bool debugMode, string baseName)
        {
            mBaseName = baseName;
            mDebugMode = debugMode;
            mParameter = parameter;
            mToolPath = toolPath;
            mTempLocation = tempLocation;

            if (!Directory.Exists(tempLocation))
            {
                Directory.CreateDirectory(tempLocation);
            }
        }

        #endregion

        #region -- Public members --

        /// <summary>
        /// Returns the recognized text, or an empty string when there are no points, no capture or
        /// no response file, on cancellation, or on any exception. The token is checked between
        /// steps and is also passed to Task.Run, but the tool's run is bounded only by
        /// delayToKillProcess milliseconds. drawVisualCue draws the first text box on the screen.
        /// </summary>
        public async Task<string> RecognizeTextAsync(Rectangle bound, Point[] lastPoints, string sourceLang, int delayToKillProcess, bool drawVisualCue, CancellationToken token)
        {
            Logger.Debug("RecognizeTextAsync bound={@bound}, lastPoints:{@fileName}", bound, lastPoints);
            try
            {
                return await Task.Run(async () =>
                {
                    // bound is passed by ref because the whole-window fallback replaces it with
                    // the window rectangle, and the cue below must be offset by the rectangle the
                    // image came from.
                    OcrRequest? request = CreateRequestAndSaveImage(ref bound, lastPoints, sourceLang, token);
                    if (request is null)
                    {
                        return string.Empty;
                    }

                    token.ThrowIfCancellationRequested();

                    await WriteRequest(request, token).ConfigureAwait(false);

                    token.ThrowIfCancellationRequested();

                    // Blocks this thread-pool thread until the tool exits or delayToKillProcess
                    // milliseconds pass.
                    RunOcrServer(mRequestFileName, delayToKillProcess);

                    token.ThrowIfCancellationRequested();

                    // Null when the tool left no response file.
                    OcrResponse? response = await ReadOcrResponse(request, token).ConfigureAwait(false);

                    if (drawVisualCue && !(response is null) && (!(response.TextBoudingBox is null)) && response.TextBoudingBox.Length > 0)
                    {
                        // Only the first box is drawn, shifted from image coordinates back to
                        // screen coordinates by the bound the image was captured from.
                        var rect = response.TextBoudingBox[0];
                        // A box at (10, 5) in the image, with bound at (300, 180), is drawn at
                        // (310, 185).
                        rect.X += bound.X;
                        rect.Y += bound.Y;

                        // Rectangle.IsEmpty is true only when X, Y, Width and Height are all zero.
                        if (!rect.IsEmpty)
                        {
                            // A Graphics for a zero handle draws on the desktop screen itself; the
                            // rectangle is not erased here.
                            using (Graphics? g = Graphics.FromHwnd(IntPtr.Zero))
                            {
                                g.DrawRectangle(Pens.MediumBlue, rect.Left, rect.Top, rect.Width, rect.Height);
                            }
                        }
                    }
                    return response != null ? response.Text : string.Empty;

                }, token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                Logger.Warning("RecognizeTextAsync Operation Canceled : {BaseName}", mBaseName);
            }
            catch (System.Exception exception)
            {
                Logger.Error(exception, "RecognizeTextAsync {BaseName}", mBaseName);
            }
            finally
            {
                // Runs after every outcome, including an empty result, so a tool left running is
                // killed and the temp files are deleted unless in debug mode.
                Clean();
            }
            return string.Empty;
        }

        /// <summary>
        /// Writes the request as JSON to mRequestFileName, which CreateRequestAndSaveImage must
        /// have set first; debug mode indents the JSON with JsonFormatter.
        /// </summary>
        private async Task WriteRequest(OcrRequest request, CancellationToken token)
        {
            // An older request file kept in debug mode is overwritten, so the file holds one document.
            using (StreamWriter? file = new StreamWriter(mRequestFileName, false))
            {
                string json = SimpleJson.SerializeObject(request);
                await file.WriteAsync(mDebugMode ? JsonFormatter.BasicFormat(json) : json).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Tries the cropped window capture first and, only when it returns null, captures the
        /// whole window at position, which may rewrite boundingRect. An exception there is logged
        /// and null is returned.
        /// </summary>
        private Bitmap? GetOcrScreenshot(ref Rectangle boundingRect, Point position)
        {
            Bitmap bitmap = GetWindowsScreenPortion(boundingRect);
            if (bitmap is null)
            {
                Logger.Debug($"{nameof(GetOcrScreenshot)} {nameof(GetWindowsScreenPortion)} return is null for {nameof(boundingRect)}:{{boundingRect}}", boundingRect);
                try
                {
                    bitmap = CaptureApplication(position, ref boundingRect);
                }

                catch (System.Exception ex)
                {
                    Logger.Error(ex, $"{nameof(GetOcrScreenshot)} {nameof(CaptureApplication)} return is null for {nameof(position)}:{{position}} {nameof(boundingRect)}:{{boundingRect}}", position, boundingRect);
                }
            }

            return bitmap;
        }

        /// <summary>
        /// Returns null when there are no points or no capture. The first point picks the window
        /// for the fallback capture. With base name "Ocr1" the files are Ocr1.png,
        /// Ocr1.Request.json and Ocr1.Response.json in the temp folder. Points are converted after
        /// the capture so they are relative to the final boundingRect.
        /// </summary>
        private OcrRequest? CreateRequestAndSaveImage(ref Rectangle boundingRect, IList<Point> lastPoints, string sourceLang, CancellationToken token)
        {
            if (lastPoints == null || !lastPoints.Any())
            {
                return null!;
            }

            Bitmap? bitmap = GetOcrScreenshot(ref boundingRect, lastPoints[0]);
            if (bitmap is null)
            {
                return null!;
            }

            // The bitmap is disposed once saved; only the PNG file is passed on.
            using (bitmap)
            {
                token.ThrowIfCancellationRequested();

                mImageFileName = Path.Combine(mTempLocation, mBaseName + ".png");
                mRequestFileName = Path.Combine(mTempLocation, mBaseName + ".Request.json");
                mResponseFileName = Path.Combine(mTempLocation, mBaseName + ".Response.json");
                // A response kept in debug mode from an earlier request must not be read as this one's.
                File.Delete(mResponseFileName);

                // Save image
                bitmap.Save(mImageFileName, System.Drawing.Imaging.ImageFormat.Png);
            }

            token.ThrowIfCancellationRequested();

            var request = new OcrRequest();

            IEnumerable<Point> points = GetPointsInRectangle(boundingRect, lastPoints);

            request.Points = points.Select(p => new OcrPoint { X = p.X, Y = p.Y }).ToArray();
            request.ImageFileName = mImageFileName;
            request.ResponseFileName = mResponseFileName;
            request.SourceLanguage = sourceLang;
            return request;
        }

        /// <summary>
        /// Returns null when no response file exists, for example when the tool was missing or had
        /// not written it before the wait ended; otherwise the whole file is deserialized.
        /// </summary>
        private static async Task<OcrResponse?> ReadOcrResponse(OcrRequest request, CancellationToken token)
        {
            if (!File.Exists(request.ResponseFileName))
            {
                Logger.Warning($"{nameof(RecognizeTextAsync)} Ocr response {{ResponseFileName}} doesn't exist", request.ResponseFileName);
                return null!;
            }

            string jsonResponse;
            using (StreamReader? file = new StreamReader(request.ResponseFileName))
            {
                jsonResponse = await file.ReadToEndAsync().ConfigureAwait(false);
            }
            return SimpleJson.DeserializeObject<OcrResponse>(jsonResponse)!;
        }

        /// <summary>
        /// Static, so Clean calls from all instances run one at a time.
        /// </summary>
        private static readonly object sLock = new object();

        /// <summary>
        /// Kills the tool if it is still running, disposes it, deletes the temp files unless in
        /// debug mode, and clears the paths. File.Exists returns false for a null path, so Clean
        /// also works when a call ended before the paths were set.
        /// </summary>
        private void Clean()
        {
            lock (sLock)
            {
                if (mExeProcess != null)
                {
                    try
                    {
                        if (!mExeProcess.HasExited)
                        {
                            mExeProcess.Kill();
                            Logger.Warning("OCR process was killed");
                        }
                    }
                    catch (System.Exception exception)
                    {
                        Logger.Warning(exception, "Clean : unable to kill OCR process");
                    }
                    // Disposed and cleared even when Kill failed.
                    mExeProcess.Dispose();
                    mExeProcess = null;
                }
                if (!mDebugMode)
                {
                    try
                    {
                        if (File.Exists(mImageFileName))
                        {
                            File.Delete(mImageFileName);
                        }

                        if (File.Exists(mRequestFileName))
                        {
                            File.Delete(mRequestFileName);
                        }

                        if (File.Exists(mResponseFileName))
                        {
                            File.Delete(mResponseFileName);
                        }
                    }

                    catch (System.Exception exception)
                    {
                        Logger.Warning(exception, "Clean : unable to Delete OCR temporary files");
                    }
                }

                mImageFileName = null;
                mRequestFileName = null;
                mResponseFileName = null;
            }
        }

        /// <summary>
        /// Fills the argument template, so "-r [request]" becomes "-r X.Request.json" for request
        /// path X.Request.json, then starts the tool hidden with its own folder as working
        /// directory. Nothing runs if the tool file or its folder is missing, and the response file
        /// is then never written.
        /// </summary>
        private void RunOcrServer(string requestPath, int maxDuration)
        {
            string parameter = mParameter?.Replace("[request]", requestPath) ?? string.Empty;

            if (!File.Exists(mToolPath))
            {
                Logger.Warning("RunOcrServer orc exe file not found {mToolPath}", mToolPath);
                return;
            }

            string? folderPath = Path.GetDirectoryName(mToolPath);
            if (string.IsNullOrWhiteSpace(folderPath) || !Directory.Exists(folderPath))
            {
                return;
            }

            var startInfo = new ProcessStartInfo();
            startInfo.CreateNoWindow = true;
            startInfo.UseShellExecute = false;
            startInfo.FileName = mToolPath;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.Arguments = parameter;
            startInfo.WorkingDirectory = folderPath;
            startInfo.ErrorDialog = false;

            // Reset first so that a failed start leaves no process for the wait below or for
            // Clean.
            mExeProcess = null;

            var stopWatch = Stopwatch.StartNew();
            try
            {
                mExeProcess = Process.Start(startInfo);
            }
            catch (System.Exception exception)
            {
                Logger.Warning(exception, "RunOcrServer OCR execution raised exception {requestPath}", requestPath);
            }
            try
            {
                if (mExeProcess != null)
                {
                    // If the process exits in time it is disposed and cleared; on timeout it stays
                    // in mExeProcess for Clean to kill.
                    if (mExeProcess.WaitForExit(maxDuration))
                    {
                        mExeProcess.Dispose();
                        mExeProcess = null;

                        // The stopwatch started before Process.Start, so this duration includes
                        // start-up.
                        long processDuration = stopWatch.ElapsedMilliseconds;

                        Logger.Debug("OCR process terminated after {oCRProcessDuration} ms", processDuration);
                    }
                    else
                    {
                        Logger.Warning("RunOcrServer ORC process not terminated after {maxDuration} ms", maxDuration);
                    }
                }
            }
            catch (System.Exception exception)
            {
                Logger.Warning(exception, "RunOcrServer OCR execution wait raised exception {requestPath}", requestPath);
            }
        }

        #endregion

    }
}
