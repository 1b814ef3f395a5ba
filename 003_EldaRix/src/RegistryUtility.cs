using System;
using Microsoft.Win32;

namespace EldaRix
{
    /// <summary>
    /// A collection of static methods that allow the user to interact with the registry in simple ways
    /// </summary>
    public static class RegistryUtility
    {
        /// <summary>
        /// Open the configuration key under the local machine hive
        /// </summary>
        /// <param name="path">subkey under Software</param>
        /// <returns>configuration key</returns>
        public static RegistryKey OpenLocalMachineSoftware(String path)
        {
            try
            {
                String key;
                RegistryKey softkey;
                // IntPtr.Size reports the pointer size of the running process, not the machine, so
                // only 64-bit processes take the Wow6432Node path.
                if (IntPtr.Size == 8) // 64 bit machine
                    key = String.Format("Software\\Wow6432Node\\{0}", path);
                else
                    key = String.Format("Software\\{0}", path);
                // The key is opened read-only, and the result is null if it does not exist. The
                // caller owns the returned key and must dispose it.
                softkey = Registry.LocalMachine.OpenSubKey(key, false);
                return softkey;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Open a subkey under the current user hive and create it if it does not already exist
        /// </summary>
        /// <param name="path">subkey path under Software</param>
        /// <returns>configuration key</returns>
        public static RegistryKey OpenOrCreateCurrentUserSoftwareKey(String path)
        {
            String key = String.Format("Software\\{0}", path);
            RegistryKey softkey = null;
            try
            {
                // Any failure to open for write, such as missing rights, is ignored and falls
                // through to creation.
                softkey = Registry.CurrentUser.OpenSubKey(key, true);
            }
            catch
            {
            }

            if (softkey != null)
                return softkey;

            try
            {
                // CreateSubKey also opens the key if it already exists, and it creates any missing
                // parent keys.
                softkey = Registry.CurrentUser.CreateSubKey(key, RegistryKeyPermissionCheck.Default);
            }
            catch
            {
                return null;
            }

            return softkey;
        }

        /// <summary>
        /// Get the string registry value at valuename within the configuration defined by key
        /// </summary>
        /// <param name="key">configuration subkey</param>
        /// <param name="valuename">value name</param>
        /// <returns>the string value if it exists or null</returns>
        public static String GetStringValue(RegistryKey key, String valuename)
        {
            if ((key == null) || String.IsNullOrEmpty(valuename))
                return null;
            
            try
            {
                // Values of other kinds, such as DWORD or binary, come back null, the same as
                // missing values.
                return key.GetValue(valuename) as String;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Set the string registry value at valuename within the configuration defined by key
        /// </summary>
        /// <param name="key">configuration subkey</param>
        /// <param name="valuename">value name</param>
        /// <param name="value">value to set</param>
        /// <returns>TRUE or FALSE</returns>
        public static bool SetStringValue(RegistryKey key, String valuename, String value)
        {
            // An empty name would address the key's default value, which this method refuses.
            if ((key == null) || String.IsNullOrEmpty(valuename))
                return false;

            try
            {
                // A string value is stored as REG_SZ. A null value throws and is reported as
                // false.
                key.SetValue(valuename, value);
            }
            catch (Exception ex)
            {
                ex.ToString();
                return false;
            }
            return true;
        }
    }
}
