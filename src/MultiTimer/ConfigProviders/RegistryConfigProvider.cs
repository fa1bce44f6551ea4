/*
 * Stores string settings in the registry under one key path, checked in both the current-user and
 * local-machine hives. Reads prefer a non-empty current-user value and fall back to the
 * local-machine one, and writes are skipped when the value seen by a read is already the same.
 * Per-user locations write only the current-user hive. Otherwise the value is written to the
 * local-machine hive and any current-user copy is deleted, so the next read sees the machine
 * value. When that write throws, the value goes to the current-user hive instead, unless the
 * location is AlwaysLocalMachine.
 */
using System;
using Microsoft.Win32;
using MultiTimer;

namespace MultiTimer.ConfigProviders
{
    class RegistryConfigProvider : IConfigProvider
    {
        #region IConfigProvider Members
        public RegistryConfigProvider(string registryPath)
        {
            // The path is appended directly to the hive name, so it is expected to begin with a
            // backslash.
            _registryPath = registryPath;
        }

        private string _registryPath;

        public string ReadValue(string valueName, bool allowExternal)
        {
            // Registry.GetValue returns null when the key does not exist and the given default
            // when only the value is missing; both null and empty fall through to the
            // local-machine lookup, and null becomes an empty string on return.
            string value = (string)Registry.GetValue("HKEY_CURRENT_USER" + _registryPath, valueName, string.Empty);
            if (String.IsNullOrEmpty(value))
            {
                string localMachineValue = (string)Registry.GetValue("HKEY_LOCAL_MACHINE" + _registryPath, valueName, string.Empty);
                if (!string.IsNullOrEmpty(localMachineValue))
                    value = localMachineValue;
            }

            return value ?? string.Empty;
        }

        public void WriteValue(string valueName, string value, ConfigurationLocation location, bool allowExternal)
        {
            // Compares against the effective value, so writing a value that matches the
            // local-machine setting while no user value exists does nothing.
            string oldvalue = ReadValue(valueName, allowExternal);
            if (value == oldvalue)
                return;

            if (location == ConfigurationLocation.AlwaysCurrentUser || location == ConfigurationLocation.CurrentUserThenLocalMachine)
            {
                Registry.SetValue("HKEY_CURRENT_USER" + _registryPath, valueName, value);
                return;
            }

            RegistryKey key = Registry.CurrentUser;
            // Opens each segment of the user path for writing, closing each intermediate key
            // except the hive root; key is null if any segment is missing, in which case there is
            // no user copy to delete.
            foreach (string piece in _registryPath.Split(new char[] { '\\' }))
            {
                if (piece.Length > 0)
                {
                    RegistryKey parent = key;
                    key = key.OpenSubKey(piece, true);
                    if (parent != Registry.CurrentUser)
                        parent.Close();
                    if (key == null)
                        break;
                }
            }

            try
            {
                Registry.SetValue("HKEY_LOCAL_MACHINE" + _registryPath, valueName, value);
                if (key != null)
                    key.DeleteValue(valueName, false);
            }
            catch
            {
                // Ends with key closed by the finally block in every path, including the rethrow.
                if (location == ConfigurationLocation.AlwaysLocalMachine)
                    throw;

                if (key != null)
                    key.SetValue(valueName, value);
                else
                    Registry.SetValue("HKEY_CURRENT_USER" + _registryPath, valueName, value);
            }
            finally
            {
                if (key != null)
                    key.Close();
            }
        }
        #endregion
    }
}
