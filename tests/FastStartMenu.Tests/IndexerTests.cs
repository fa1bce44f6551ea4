/*
 * Stresses the start menu indexer's search while its private create and delete methods run
 * concurrently on another thread. Those are the calls a menu watcher would make. Of the 2000
 * seeded names, only "App 1999" contains both "app" and "1999". Each search must therefore return
 * exactly one result while the other thread keeps adding and removing an unrelated Notepad entry.
 */
using System.Reflection;
using System.Threading;
using Xunit;

namespace FastStartMenu.Tests
{
    public class IndexerTests
    {
        [Fact]
        public void SearchHoldsWhileTheWatcherChangesTheMenu()
        {
            var indexer = new StartMenuIndexer();
            MethodInfo create = typeof(StartMenuIndexer).GetMethod("CreateStartMenuItemFor", BindingFlags.NonPublic | BindingFlags.Instance);
            MethodInfo delete = typeof(StartMenuIndexer).GetMethod("DeleteStartMenuItem", BindingFlags.NonPublic | BindingFlags.Instance);
            for (int i = 0; i < 2000; i++)
                create.Invoke(indexer, new object[] { "/menu/App " + i + ".lnk", 6 });
            bool stop = false;
            var watcher = new Thread(delegate()
            {
                while (!stop)
                {
                    create.Invoke(indexer, new object[] { "/menu/Notepad.lnk", 6 });
                    delete.Invoke(indexer, new object[] { "/menu/Notepad.lnk" });
                }
            });
            watcher.Start();
            // The stop flag and Join sit in finally, so the churning thread ends even when an
            // assertion throws.
            try
            {
                for (int i = 0; i < 500; i++)
                    Assert.Single(indexer.Find(new[] { "app", "1999" }, 10));
            }
            finally
            {
                stop = true;
                watcher.Join();
            }
        }
    }
}
