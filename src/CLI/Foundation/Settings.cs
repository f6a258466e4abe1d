using System;

using Microsoft.Win32;

using PRIRETIA.ACE.Common;

namespace PRIRETIA.ACE.CLI.Foundation
{
    /// <summary>
    /// Reads the user's settings under HKCU Software\PRIRETIA\ACE\Settings.
    /// </summary>
    internal static class Settings
    {
        private static readonly string Packages_Name = "Packages";

        /// <summary>
        /// Returns the string value name of the settings key at location, or null when the key or
        /// the value is missing.
        /// </summary>
        internal static string ReadSetting(String[] location, string name)
        {
            string path = CCCRegistry.CCCRootRegistry + CCCRegistry.Settings_Name + CCCRegistry.BackSlash_Name + String.Join(CCCRegistry.BackSlash_Name, location);

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path))
            {
                return key == null ? null : key.GetValue(name) as string;
            }
        }

        /// <summary>
        /// Returns the package whose folder is set under Settings\Packages.
        /// </summary>
        internal static PackageInfo ReadPackage(string packageName)
        {
            PackageInfo packageInfo = new PackageInfo();
            packageInfo.Location = ReadSetting(new String[] { Packages_Name }, packageName);

            return packageInfo;
        }
    }
}
