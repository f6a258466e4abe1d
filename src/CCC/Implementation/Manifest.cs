/*
 * Loads the component manifest and resolves a requested component name against it. GetXManifest
 * creates and reads a manifest. BuildTree first looks the name up directly; if that fails, it
 * reads a comma-separated alias list from settings and takes the first alias the manifest knows.
 * On success the caller's name is replaced by the resolved one.
 */
using System;

using PRIRETIA.ACE.CLI.Foundation;
using PRIRETIA.ACE.LOG.Foundation;

namespace PRIRETIA.ACE.CCC.Implementation 
{
    internal static class Manifest
    {
        private static readonly string CLI_Name = "CLI";
        private static readonly string Components_Name = "Components";

        /// <summary>
        /// Path handed to Settings.ReadSetting; the requested component name is the key read under
        /// it.
        /// </summary>
        private static readonly String[] Location = new String[] { CLI_Name, Components_Name };

        internal static XManifest GetXManifest()
        {
            XManifest manifest = XManifest.NewXManifest();

            // If NewXManifest returns null, reading is skipped and null is returned, and BuildTree
            // then reports failure.
            manifest?.ReadManifest();

            return manifest;
        }

        internal static bool BuildTree(ref string componentName, XManifest manifest, out XComponentBase xc)
        {
            bool ok = false;

            if (componentName == null)
            {
                LogMessages.ReportNullArgumentAndThrowException("componentName");
            }

            XComponentBase xcLocal = null;

            if (manifest != null)
            {
                if ((xcLocal = manifest.Components.Find(componentName)) != null)
                {
                    xc = xcLocal;
                    // The caller's name becomes the Name the found component carries.
                    componentName = xc.Name;
                    ok = true;
                }
                else
                {
                    string name = Settings.ReadSetting(Location, componentName);
                    if (name != null)
                    {
                        // Example: a setting of "A, ,B" splits into "A", " " and "B"; the blank
                        // entry is skipped after trimming, and A is tried before B.
                        var names = name.Split(',');
                        if (null != names && 0 < names.Length)
                        {
                            foreach (var alias in names)
                            {
                                if (null != alias)
                                {
                                    string aliasName = alias.Trim();
                                    if (0 < aliasName.Length)
                                    {
                                        if ((xcLocal = manifest.Components.Find(aliasName)) != null)
                                        {
                                            // Here the alias itself, not the component's Name, is
                                            // passed back to the caller.
                                            componentName = aliasName;
                                            ok = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                ok = false;
            }

            // On every failure path xcLocal is null here, so xc comes back null whenever false is
            // returned.
            xc = xcLocal;

            return ok;
        }
    }
}
