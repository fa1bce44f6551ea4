/*
 * Checks that the icon loader, which reports back through a form, raises an icon event for an
 * existing file and an existing folder but not for a missing path. The events arrive in input
 * order, followed by the finish event. The test pumps the message loop itself until the finish
 * event arrives or ten seconds pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace FastStartMenu.Tests
{
    public class IconLoaderTests
    {
        [Fact]
        public void IconsAreLoadedForExistingFilesOnly()
        {
            string file = typeof(IconLoader).Assembly.Location;
            string folder = Path.GetDirectoryName(file);
            string missing = Path.Combine(folder, "missing.exe");
            using (Form form = new Form())
            using (IconLoader loader = new IconLoader(form))
            {
                // Reading Handle makes the form's window handle exist before Load is called.
                _ = form.Handle;
                List<IconLoader.IconLoadedEventArgs> loaded = new List<IconLoader.IconLoadedEventArgs>();
                bool finished = false;
                loader.IconLoaded += delegate(object sender, IconLoader.IconLoadedEventArgs args) { loaded.Add(args); };
                loader.Finished += delegate { finished = true; };
                loader.Load(new[] { file, missing, folder });

                // DoEvents handles queued window messages on this thread. The ten-second limit
                // lets a loader that never finishes fail the assertion below instead of hanging
                // the test run.
                DateTime limit = DateTime.Now.AddSeconds(10);
                while (!finished && DateTime.Now < limit)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                Assert.True(finished);
                // missing.exe yields no event, so exactly two names are expected, in the order
                // they were passed.
                Assert.Equal(new[] { file, folder }, loaded.ConvertAll(args => args.FileName));
                foreach (IconLoader.IconLoadedEventArgs args in loaded)
                {
                    // Every loaded entry must carry a 16-pixel small image and a 32-pixel large
                    // one.
                    Assert.Equal(16, args.SmallImage.Width);
                    Assert.Equal(32, args.LargeImage.Width);
                }
            }
        }
    }
}
