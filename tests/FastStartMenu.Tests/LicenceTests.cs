/*
 * With a fresh test application name, the licence state must report a trial that has already
 * expired. It must also refuse a malformed code and an empty one. A refused code must leave no
 * "key" value in either the user or the machine hive. Storing a 40-character id and setting the
 * name again must still report expiry. Remove in finally deletes the test keys whether or not an
 * assertion fails.
 */
using Microsoft.Win32;
using Xunit;

namespace FastStartMenu.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void WithoutKeyOrValidIdTheTrialHasExpiredAndWrongCodesAreRefused()
        {
            try
            {
                ApplicationData.ApplicationName = TestRegistry.Name;
                Assert.True(ApplicationData.IsTrial);
                Assert.True(ApplicationData.HasExpired);

                Assert.False(ApplicationData.ActivateNewCode("QWERT-YUIOP-ASDFG-KZXCV-NM234"));
                Assert.False(ApplicationData.ActivateNewCode(string.Empty));
                Assert.Null(Registry.GetValue(TestRegistry.CurrentUser, "key", null));
                Assert.Null(Registry.GetValue(TestRegistry.LocalMachine, "key", null));

                Registry.SetValue(TestRegistry.CurrentUser, "id", new string('7', 40));
                ApplicationData.ApplicationName = TestRegistry.Name;
                Assert.True(ApplicationData.HasExpired);
            }
            finally
            {
                TestRegistry.Remove();
            }
        }
    }
}
