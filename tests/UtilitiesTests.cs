/*
 * Tests standalone helpers: deflate round trips, fitting images into a size, the stopwatch log
 * switched on through the registry, rolling log files, HResults of SOAP exceptions,
 * culture-independent number text, and the LibParameters and ErrorCollection lists. Tests that
 * change global state, such as registry values, the current directory or the thread culture, put
 * it back in finally blocks.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web.Services.Protocols;
using Connectivity.Library.Common.ContentCenter.Objects;
using Connectivity.Library.Common.Utilities;
using Microsoft.Win32;
using Xunit;

namespace Connectivity.Library.Common.Tests
{
    public class UtilitiesTests
    {
        [Fact]
        public void DeflateThenInflateGivesTheBytesBack()
        {
            // 500 repeated letters compress well, so the packed buffer must come out shorter.
            byte[] data = Encoding.UTF8.GetBytes(new string('a', 500) + "xyz");
            byte[] packed = CompressUtil.DeflateBuffer(data);
            Assert.True(packed.Length < data.Length);
            Assert.Equal(data, CompressUtil.InflateBuffer(packed));
        }

        [Fact]
        public void GetResizedBitmapFitsAndCentresTheImageOnWhite()
        {
            var wide = new Bitmap(400, 200);
            using (Graphics g = Graphics.FromImage(wide))
                g.Clear(Color.Red);
            var small = new Bitmap(50, 30);
            using (Graphics g = Graphics.FromImage(small))
                g.Clear(Color.Blue);

            // 400x200 fits into 100x100 as 100x50, centred from row 25 to row 74, so (50,50) is
            // red and (50,10) is white padding.
            Bitmap fitted = ImageUtil.GetResizedBitmap(wide, new Size(100, 100));
            Assert.Equal(new Size(100, 100), fitted.Size);
            Assert.Equal(Color.Red.ToArgb(), fitted.GetPixel(50, 50).ToArgb());
            Assert.Equal(Color.White.ToArgb(), fitted.GetPixel(50, 10).ToArgb());

            // The 50x30 image is not enlarged: centred, it spans x 25..74 and y 35..64, so (30,40)
            // is blue and (20,40) is white.
            Bitmap centred = ImageUtil.GetResizedBitmap(small, new Size(100, 100), true);
            Assert.Equal(Color.Blue.ToArgb(), centred.GetPixel(30, 40).ToArgb());
            Assert.Equal(Color.White.ToArgb(), centred.GetPixel(20, 40).ToArgb());
            // With the third argument true, the test expects dark gray at the left edge and light
            // gray at the right.
            Assert.Equal(Color.DarkGray.ToArgb(), centred.GetPixel(0, 50).ToArgb());
            Assert.Equal(Color.LightGray.ToArgb(), centred.GetPixel(99, 50).ToArgb());

            // When the fourth argument is false, the scaled image comes back at 100x50 with no
            // padding.
            Assert.Equal(new Size(100, 50), ImageUtil.GetResizedBitmap(wide, new Size(100, 100), false, false).Size);
            // An image already at the requested size is returned as the same object.
            Assert.Same(small, ImageUtil.GetResizedBitmap(small, new Size(50, 30)));
        }

        [Fact]
        public void StopwatchLogsItsTimersWhenTheRegistrySwitchesLoggingOn()
        {
            string log = Path.GetTempFileName();
            // Logging is switched on by these values under the current user's key; finally removes
            // them again even if the timers throw.
            RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Autodesk");
            try
            {
                key.SetValue("LibraryLogging", 1);
                key.SetValue("LibraryLoggingPath", log);
                Performance.Stopwatch.BeginTimer("publish");
                Performance.Stopwatch.EndTimer("publish");
                // Asking a timer that never started still returns a small elapsed time and writes
                // a log line with an empty checkpoint.
                Assert.True(Performance.Stopwatch.GetTimerElapsedTime("never started").TotalMilliseconds < 1000);
            }
            finally
            {
                key.DeleteValue("LibraryLogging", false);
                key.DeleteValue("LibraryLoggingPath", false);
                key.Close();
            }
            string[] lines = File.ReadAllLines(log);
            File.Delete(log);
            // Three lines: begin, end, and the query on the timer that never started.
            Assert.Equal(3, lines.Length);
            Assert.StartsWith("Timer [publish], Checkpoint [--->BeginTimer<---]: ", lines[0]);
            Assert.StartsWith("Timer [publish], Checkpoint [--->EndTimer<---]: ", lines[1]);
            Assert.StartsWith("Timer [never started], Checkpoint []: ", lines[2]);
        }

        /// <summary>
        /// The stamp goes down to seven fractional digits of a second, so files created a few
        /// milliseconds apart get different names.
        /// </summary>
        class FineLogger : RollingLogger
        {
            public static string Base;
            public override RollingLoggerData Initialize() => new RollingLoggerData(Base, "-HHmmssfffffff", ".txt", null);
        }

        [Fact]
        public void RollingLogWritesStampedLinesAndRollsToANewDatedFileOnItsFirstWriteOnly()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string cwd = Environment.CurrentDirectory;
            Directory.CreateDirectory(dir);
            try
            {
                // Without its config section the listener keeps its default c:\temp name, which Mono puts under the current folder.
                Environment.CurrentDirectory = dir;
                var listener = new RollingLogListener();
                listener.WriteLine("one");
                listener.Write("two ");
                listener.WriteLine("three");
                listener.Close();
                // The listener writes exactly one file, named "sl-" plus twelve digits with a .log
                // extension.
                string file = Assert.Single(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
                Assert.Matches(@"sl-\d{12}\.log$", file);
                // Each line starts with one time stamp.
                string[] lines = File.ReadAllLines(file), texts = { " one", " two three" };
                Assert.Equal(2, lines.Length);
                for (int i = 0; i < 2; i++)
                {
                    Assert.EndsWith(texts[i], lines[i]);
                    // Whatever comes before the text must parse as a date and time.
                    Assert.True(DateTime.TryParse(lines[i].Substring(0, lines[i].Length - texts[i].Length), out _));
                }

                FineLogger.Base = Path.Combine(dir, "logs", "app");
                var logger = new FineLogger();
                // The sleeps keep the stamps of construction and of the first write apart.
                Thread.Sleep(5);
                logger.WriteLine("one");
                Thread.Sleep(5);
                logger.WriteLine("two");
                logger.Close();
                // Ordinal order puts the earlier stamp first. The file opened at construction
                // stays empty, and the first write rolls to a new file that then takes both lines.
                string[] files = Directory.GetFiles(Path.Combine(dir, "logs")).OrderBy(f => f, StringComparer.Ordinal).ToArray();
                Assert.Equal(2, files.Length);
                Assert.Empty(File.ReadAllText(files[0]));
                // The last four characters of each line are the text after its stamp.
                Assert.Equal(new[] { " one", " two" }, File.ReadAllLines(files[1]).Select(l => l.Substring(l.Length - 4)));
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ServerSOAPExceptionCarriesTheSoapErrorCodeInItsHResult()
        {
            var soap = new ServerSOAPException(new SoapException("1234", SoapException.ServerFaultCode));
            // The SOAP message "1234" is 0x4D2, which appears in the low bits of the HResult.
            Assert.Equal(unchecked((int)0x800404D2), soap.HResult);
            // Wrapping a ServerSOAPException keeps its HResult.
            Assert.Equal(soap.HResult, new ServerSOAPException(soap).HResult);
            // An empty message, or an exception that is not a SoapException, leaves the general
            // failure value.
            Assert.Equal(unchecked((int)0x80004005), new ServerSOAPException(new SoapException("", SoapException.ServerFaultCode)).HResult);
            Assert.Equal(unchecked((int)0x80004005), new ServerSOAPException(new InvalidOperationException("1234")).HResult);
        }

        [Fact]
        public void XmlUtilWritesAndReadsSixDecimalsWithAPointInAnyCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // German formatting uses a decimal comma, so the point in the output shows that
                // the culture is ignored.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                // Written with six decimals: 1.23456789 rounds to 1.234568.
                Assert.Equal("1.234568", XmlUtil.ToString(1.23456789));
                // Reading also rounds to six decimals, so 2.5000004 comes back as exactly 2.5.
                Assert.Equal(2.5, XmlUtil.ToDouble("2.5000004"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void LibParametersAndErrorCollectionKeepWhatTheCallersAdd()
        {
            var parameters = new LibParameters();
            var length = new LibParameter("Length", "10");
            parameters.Add(length);
            parameters.Insert(0, new LibParameter("Width"));
            Assert.Same(length, parameters["Length"]);
            Assert.Equal("Width", parameters[0].ParamName);
            parameters.Remove(length);
            Assert.Null(parameters["Length"]);
            Assert.Equal(1, parameters.Count);
            // Through the non-generic IList, anything that is not a LibParameter is refused with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => ((System.Collections.IList)parameters).Add("Length"));

            var errors = new ErrorCollection();
            Assert.False(errors.ErrorOccured);
            Assert.Null(errors.FirstError());
            // An empty parameter array is allowed.
            errors.AddError(ErrorCollection.ErrorCode.kElemChgFailed, new string[] { });
            errors.AddError(ErrorCollection.ErrorCode.kDeltaAppliedToWrongElem, "Row", "7");
            Assert.True(errors.ErrorOccured);
            Assert.Equal(2, errors.ErrorCount);
            Assert.Equal(ErrorCollection.ErrorCode.kElemChgFailed, errors.FirstError().m_Code);
            // NextError advances from FirstError, and its parameters are joined with ';'.
            Assert.Equal("Row;7", errors.NextError().m_Params);
            Assert.Null(errors.NextError());
            // FirstError moves the cursor back to the start after NextError has run past the end.
            Assert.Equal(ErrorCollection.ErrorCode.kElemChgFailed, errors.FirstError().m_Code);
        }
    }
}
