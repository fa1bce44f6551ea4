/*
 * Covers hot key parsing, hot key naming and where settings are stored. A hot key string is
 * "modifiers,keycode": modifiers 3 read as Ctrl+Alt and key code 120 is F9. An empty string falls
 * back to Win+Space. UpdateFreq defaults to 7 and is written to the machine hive. HotKey is
 * written to the user hive and read back from there.
 */
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace FastStartMenu.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SecondStartHintNamesTheStoredHotKey()
        {
            int keyCode, modifiers;
            SearchForm.ParseHotKey("3,120", out keyCode, out modifiers);
            Assert.Equal(3, modifiers);
            Assert.Equal(Keys.F9, (Keys)keyCode);
            Assert.Equal("Ctrl+Alt+F9", ConfigForm.GetModifierName(modifiers) + ConfigForm.GetKeyName((Keys)keyCode));

            SearchForm.ParseHotKey(string.Empty, out keyCode, out modifiers);
            Assert.Equal("Win+Space", ConfigForm.GetModifierName(modifiers) + ConfigForm.GetKeyName((Keys)keyCode));
        }

        [Fact]
        public void SettingsLandWhereTheirLocationSays()
        {
            try
            {
                ApplicationData.ApplicationName = TestRegistry.Name;
                Assert.Equal(7, ApplicationData.UpdateFreq);

                // A user-hive value of 3 is planted first, so the test can see that writing 5
                // lands in the machine hive and leaves no user-hive copy.
                Registry.SetValue(TestRegistry.CurrentUser, "UpdateFreq", "3");
                ApplicationData.UpdateFreq = 5;
                Assert.Equal("5", Registry.GetValue(TestRegistry.LocalMachine, "UpdateFreq", null));
                Assert.Null(Registry.GetValue(TestRegistry.CurrentUser, "UpdateFreq", null));

                // A different machine-hive value is planted so that reading HotKey back must
                // return the user-hive value.
                Registry.SetValue(TestRegistry.LocalMachine, "HotKey", "8,32");
                ApplicationData.HotKey = "3,120";
                Assert.Equal("3,120", Registry.GetValue(TestRegistry.CurrentUser, "HotKey", null));
                Assert.Equal("3,120", ApplicationData.HotKey);
            }
            finally
            {
                TestRegistry.Remove();
            }
        }
    }
}
