using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FastStartMenu.Tests
{
    /// <summary>
    /// Registry keys of a test-only application name
    /// </summary>
    static class TestRegistry
    {
        /// <summary>
        /// Tests share these keys and the static ApplicationData, so test parallelization is turned
        /// off.
        /// </summary>
        public const string Name = "StartMenuSearchTest";
        public const string CurrentUser = @"HKEY_CURRENT_USER\Software\SELVEVEX Tech\" + Name;
        public const string LocalMachine = @"HKEY_LOCAL_MACHINE\Software\SELVEVEX Tech\" + Name;

        /// <summary>
        /// Remove what a test wrote
        /// </summary>
        public static void Remove()
        {
            // Passing false makes a missing key no error, so this can run after any test.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\SELVEVEX Tech\" + Name, false);
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\SELVEVEX Tech\" + Name, false);
        }
    }
}
