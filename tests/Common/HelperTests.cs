/*
 * Unit tests for the common helpers. Each test calls a static helper or a small service with fixed
 * input and checks the exact result. Between them they cover rollover trace file names, time span
 * text, the Hashtable XML round trip, color and path formatting, arrow drawing, operator images,
 * the exit-state log kept in the registry, and the RSS loader's cache. The only state shared
 * across the process is ExitStateManager.RegistryKey, which the registry test points at a new
 * random key under the current user. The RSS test writes its feed to the temp folder and reads the
 * cache back from there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using Xunit;
using Zalbemex.TraceAnalyzer.Common;
using Zalbemex.TraceAnalyzer.Common.Rss;

namespace BackEnd.Tests.Common
{
    public class HelperTests
    {
        [Fact]
        public void RolloverNamesSplitAndSortByTheirNumber()
        {
            int rollover;
            // The rollover number is the number after the last underscore, and both the folder and
            // the .trc extension are dropped, so traces/MyTrace_3.trc gives the core name MyTrace
            // and rollover 3.
            Assert.Equal("MyTrace", TAUtils.GetTraceCoreName(Path.Combine("traces", "MyTrace_3.trc"), out rollover));
            Assert.Equal(3, rollover);
            // A suffix that is not a number stays part of the name, and rollover comes back as -1.
            Assert.Equal("MyTrace_x", TAUtils.GetTraceCoreName("MyTrace_x.trc", out rollover));
            Assert.Equal(-1, rollover);

            List<object> files = new List<object>(new object[] { "T_10.trc", "T_2.trc", "T.trc" });
            // The comparer orders by rollover number, not by text: text order would put T_10
            // before T_2. The file with no suffix sorts first.
            files.Sort(new RolloverFileNameComparison());
            Assert.Equal(new object[] { "T.trc", "T_2.trc", "T_10.trc" }, files.ToArray());
        }

        [Fact]
        public void TimeSpanTextDropsSecondsOnceHoursShow()
        {
            TimeSpan span = new TimeSpan(1, 2, 5, 7);
            // One day, 2 hours, 5 minutes and 7 seconds is 26 hours. The default form leaves out
            // seconds once hours show, while passing false keeps them.
            Assert.Equal("26 hours 5 min.", TAUtils.TimeSpanToString(span));
            Assert.Equal("26 hours 5 min. 7 sec.", TAUtils.TimeSpanToString(span, false));
            // Less than a second gives an empty string.
            Assert.Equal("", TAUtils.TimeSpanToString(TimeSpan.FromMilliseconds(400)));
        }

        [Fact]
        public void HashtableSurvivesTheXmlRoundTrip()
        {
            Hashtable t = new Hashtable();
            t["a"] = "1 < 2";
            t["b"] = 7;
            // Values come back as strings, so the int 7 returns as "7", and the < inside the text
            // must survive XML escaping.
            Hashtable back = TAUtils.XmlToHashtable(TAUtils.HashtableToXml(t));
            Assert.Equal("1 < 2", back["a"]);
            Assert.Equal("7", back["b"]);
            // GetMeasurement parses the stored string as a number; text that does not parse, such
            // as 1 < 2, gives 0.
            Assert.Equal(0.0, TAUtils.GetMeasurement(back, "a"));
            Assert.Equal(7.0, TAUtils.GetMeasurement(back, "b"));
            // Empty XML input yields an empty table rather than an exception.
            Assert.Empty(TAUtils.XmlToHashtable(""));
        }

        [Fact]
        public void SmallHelpersFormatAsDocumented()
        {
            // Colors print as lowercase #rrggbb hex: 255, 128, 0 becomes ff, 80, 00.
            Assert.Equal("#ff8000", TAUtils.ColorToString(Color.FromArgb(255, 128, 0)));
            // Surrounding spaces and the leading and trailing slashes of either kind are trimmed,
            // and the inner separator is kept.
            Assert.Equal("dir/file", NameFormatter.Format("  /dir/file\\ "));
            // XML schema type names map to CLR types: unsignedint maps to int, and date to string.
            Assert.Equal(typeof(int), TAUtils.GetTypeFromXmlType("unsignedint"));
            Assert.Equal(typeof(string), TAUtils.GetTypeFromXmlType("date"));
            // Surrounding whitespace does not stop text from counting as XML.
            Assert.True(TAUtils.IsXmlText(" <a/> "));
            Assert.False(TAUtils.IsXmlText("Standard"));
        }

        [Fact]
        public void DirectArrowIsDrawnBetweenItsPoints()
        {
            using (Bitmap bitmap = new Bitmap(100, 70))
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                // The arrow runs from (10,10) to (90,60), so its midpoint (50,35) must take the
                // highlight color, while (20,55) lies off the line and stays white.
                new Zalbemex.TraceAnalyzer.Common.Graphics.GraphicsServices().DrawDirectArrow(g, new Point(10, 10), new Point(90, 60), 3, true);
                Assert.Equal(SystemColors.Highlight.ToArgb(), bitmap.GetPixel(50, 35).ToArgb());
                Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(20, 55).ToArgb());
            }
        }

        [Fact]
        public void OperatorNamesFindTheirImages()
        {
            // Both a known and an unknown operator get an image; the unknown name falls back to an
            // image 16 pixels wide.
            Image seek = ExecutionPlanImagesManager.GetImageForOperator("Clustered Index Seek");
            Image unknown = ExecutionPlanImagesManager.GetImageForOperator("No Such Operator");
            Assert.NotNull(seek);
            Assert.NotNull(unknown);
            Assert.Equal(16, unknown.Width);
        }

        [Fact]
        public void ValueOfAGoneProcessReadsAsIncorrectlyTerminated()
        {
            // A random key under the current user keeps this test apart from other runs and from
            // other registry data.
            ExitStateManager.RegistryKey = @"Software\BackEndTests\" + Guid.NewGuid().ToString("N");
            // Start followed by Exit is a clean run, so no incorrect termination is reported.
            ExitStateManager.Start();
            Assert.False(ExitStateManager.IncorrectlyTerminated);
            ExitStateManager.Exit();

            // The test writes a value named by a process number that is not running, and expects
            // it to count as a run that never exited until ClearLog removes it.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ExitStateManager.RegistryKey))
                key.SetValue("999999", "");
            Assert.True(ExitStateManager.IncorrectlyTerminated);
            ExitStateManager.ClearLog();
            Assert.False(ExitStateManager.IncorrectlyTerminated);
        }
    

        [Fact]
        public void FeedFromAFileIsCachedAndTransformedByTheCallersStylesheet()
        {
            // The feed is a local file under a random name, which the loader reads through a file
            // URI.
            string feed = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(feed, "<rss><channel><item><title>First post</title></item></channel></rss>");
            // The stylesheet is loaded from this test assembly's embedded resources by its
            // resource name.
            RssLoader loader = new RssLoader(typeof(HelperTests).Assembly, "BackEnd.Tests.rss.xslt", new Uri(feed).AbsoluteUri);
            // Deleting any earlier cache makes the wait loop below wait for this run's download.
            if (File.Exists(loader.CacheFileName))
                File.Delete(loader.CacheFileName);

            using (System.Windows.Forms.WebBrowser browser = new System.Windows.Forms.WebBrowser())
            {
                loader.Init(browser);
                // Polls up to 100 times at 100 ms each, about 10 seconds, for the cache file, then
                // pauses once more before the browser is disposed.
                for (int i = 0; i < 100 && !loader.CacheExists; i++)
                    Thread.Sleep(100);
                Thread.Sleep(300);
            }
            // Mono's WebBrowser shows no document, so the page is read back from the cache
            Assert.Contains("First post", File.ReadAllText(loader.CacheFileName));
            // GetHtmlFromCache is private, so it is called by reflection; the stylesheet is
            // expected to turn each item title into a list item.
            string html = (string)typeof(RssLoader).GetMethod("GetHtmlFromCache", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(loader, null);
            Assert.Contains("<li>First post</li>", html);
        }
    }
}
