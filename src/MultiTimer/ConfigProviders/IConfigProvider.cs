/*
 * Declares a contract for reading and writing named string settings, plus an enum of storage
 * locations.
 */
#region Using Directives
#endregion

namespace MultiTimer.ConfigProviders {
    public enum ConfigurationLocation {
         AlwaysLocalMachine,
        AlwaysCurrentUser,
        LocalMachineThenCurrentUser,
        CurrentUserThenLocalMachine,
    }

    interface IConfigProvider {
        #region Methods
        string ReadValue(string valueName, bool allowExternal);

        /// <summary>
        /// Only writes take a location; ReadValue has no location argument.
        /// </summary>
        void WriteValue(string valueName, string value, ConfigurationLocation location, bool allowExternal);
        #endregion
    }

}
