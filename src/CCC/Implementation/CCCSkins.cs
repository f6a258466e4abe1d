/*
 * Fills a per-user registry list of skins once, from two package folders. PopulateSkinRegistry
 * returns early if the HKCU skins key already exists. Otherwise it scans the branding package's
 * Skins subfolder first, then the skins package folder, through PopulateSkinListFromFolder, which
 * adds one Skin per subfolder that holds exactly one .uis file. Each collected skin becomes a
 * subkey, named after the skin, holding root, name and relative file values.
 */
using System;
using System.IO;
using System.Collections.Generic;
using PRIRETIA.ACE.LOG.Foundation;
using PRIRETIA.ACE.CLI.Foundation;
using Microsoft.Win32;
using System.Globalization;

namespace PRIRETIA.ACE.CCC.Implementation
{
    /// <summary>
    /// Responsible for updating the registry skins list from the packages
    /// </summary>
    internal static class CCCSkins
    {
        /// <summary>
        /// The trailing backslash makes Path.Combine return a folder path ending in a separator,
        /// which shapes the relative file paths built later.
        /// </summary>
        private static readonly string SKINS_FOLDER = @"Skins\";
        private static readonly string BRANDING_PACKAGE = @"Branding";
        private static readonly string SKINS_PACKAGE = @"Skins";
        private static readonly string REG_VALUE_SKIN_ROOT = "SkinRoot";
        private static readonly string REG_VALUE_SKIN_NAME = "SkinName";
        private static readonly string REG_VALUE_SKIN_FILE = "SkinFile"; 
        private static readonly string REG_KEY_SKINS = @"Software\PRIRETIA\ACE\Skins";

        internal static void PopulateSkinRegistry()
        {
            try
            {
                // when HKCU skins key exists, skip updating skin registry
                using (RegistryKey existingKey = Registry.CurrentUser.OpenSubKey(REG_KEY_SKINS))
                {
                    // Any existing key, even an empty one, stops the scan, so skins added to the
                    // packages afterwards are not registered.
                    if (existingKey != null)
                    {
                    // skip, key already exists
                    existingKey.Close();
                        return;
                    }
                }

            // Looks for branded skins and regular skins availible and updates
            // them in the registry
            Dictionary<string, Skin> skinList = new Dictionary<string, Skin>();

                PackageInfo brandingPackageInfo = Settings.ReadPackage(BRANDING_PACKAGE);
                // A package with a null or empty location is skipped rather than scanned.
                if (brandingPackageInfo.Location != null && !brandingPackageInfo.Location.Equals(string.Empty))
                {
                    string brandingFolder = Path.Combine(brandingPackageInfo.Location, SKINS_FOLDER);
                    // Branding is scanned before the skins package, so on a name clash the
                    // branding skin is the one kept.
                    PopulateSkinListFromFolder(brandingFolder, ref skinList);
                }

                PackageInfo skinsPackageInfo = Settings.ReadPackage(SKINS_PACKAGE);
                if (skinsPackageInfo.Location != null && !skinsPackageInfo.Location.Equals(string.Empty))
                {
                    PopulateSkinListFromFolder(skinsPackageInfo.Location, ref skinList);
                }

                // The key is only created when at least one skin was found, so an empty scan
                // leaves no key and the next call scans again.
                if (skinList.Count > 0)
                {
                    using (RegistryKey skinsKey = Registry.CurrentUser.CreateSubKey(REG_KEY_SKINS))
                    {
                        RegistryKey skinRegistry;
                        foreach (Skin skin in skinList.Values)
                        {
                            // CreateSubKey opens the subkey if it exists, so rewriting a skin
                            // overwrites its three values.
                            skinRegistry = skinsKey.CreateSubKey(skin.SkinName);
                            try
                            {
                                skinRegistry.SetValue(REG_VALUE_SKIN_ROOT, skin.RootName);
                                skinRegistry.SetValue(REG_VALUE_SKIN_NAME, skin.SkinName);
                                skinRegistry.SetValue(REG_VALUE_SKIN_FILE, skin.FileName);
                            }
                            finally
                            {
                                if (skinRegistry != null)
                                {
                                    skinRegistry.Dispose();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The catch covers the registry writes too: a failure partway leaves the parent
                // key behind, and later calls then skip the scan.
                LogMessages.Exception(ex);
            }
        }

        /// <summary>
        /// Scan specified folder for skins and add them to the skin list
        /// Throw Exception if there was an error
        /// </summary>           
        private static void PopulateSkinListFromFolder(string folder, ref Dictionary<string, Skin> skinList)
        {
            // A missing folder is logged and leaves the list unchanged instead of throwing.
            if (!Directory.Exists(folder))
            {
                LogMessages.LogError("Failed to add skins. Folder does not exists [" + folder + "]");
                return;
            }

            string[] folders = Directory.GetDirectories(folder);
            foreach (string skinFolder in folders)
            {
                string[] files = Directory.GetFiles(skinFolder, @"*.uis", SearchOption.TopDirectoryOnly);
                string skinFile = null;
                int skinFileCount = 0;
                foreach (string file in files)
                {
                    // The "*.uis" search pattern can also match longer extensions such as ".uisx",
                    // so this exact comparison counts only true .uis files.
                    if (Path.GetExtension(file).ToLower(CultureInfo.InvariantCulture).Equals(@".uis"))
                    {
                        skinFileCount += 1;
                        skinFile = file;
                    }
                }

                // A folder with no .uis file, or with two or more, is skipped.
                if (skinFileCount != 1)
                {
                    LogMessages.LogError("Skipping [" + skinFolder + "] when scanning for skins. There should be exactly one skin file.");
                    continue;
                }

                string skinName = Path.GetFileNameWithoutExtension(skinFile);
                // The first skin found with a name wins, and later duplicates are logged and
                // dropped.
                if (skinList.ContainsKey(skinName))
                {
                    LogMessages.LogError("Skipping skin [" + skinName + "] when scanning for skins. Duplicate skin name.");
                    continue;
                }

                // With folder "C:\Pkg\Branding\Skins\" and skin file
                // "C:\Pkg\Branding\Skins\Blue\Blue.uis", this yields "Blue\Blue.uis".
                string relativeFile = skinFile.Replace(folder, "");
                skinList.Add(skinName, new Skin(folder, skinName, relativeFile, false));
            }
        }
    }
}
