namespace PRIRETIA.ACE.Common
{
    using System;
    using System.Globalization;
    using System.Security;

    /// <summary>
    /// Class for CCC Registry manipulations.
    /// </summary>
    internal static class CCCRegistry
    {
        /// <summary>
        /// CCC registry area. 
        /// </summary>
        internal static readonly string CCCRootRegistry = @"Software\PRIRETIA\ACE\";

        /// <summary>
        /// CCC Registry Default key. 
        /// </summary>
        internal static readonly string Default_KeyName = "Default";

        /// <summary>
        /// BackSlash character.
        /// </summary>
        internal static readonly string BackSlash_Name = @"\";

        /// <summary>
        /// Keys to be removed key string.
        /// </summary>
        internal static readonly string KeysToBeRemoved_Name = "KeysToBeRemoved";

        /// <summary>
        /// POD Settings key string.
        /// </summary>
        internal static readonly string Settings_Name = "Settings";

        /// <summary>
        /// CCC Ignore Dismissables key string.
        /// </summary>
        internal static readonly string Dismissables_Name = "Dismissables";

        /// <summary>
        /// ':' character.
        /// </summary>
        internal static readonly char Colon_Name = ':';

        /// <summary>
        /// Name of the value to set when the value name cannot be empty string ("")
        /// but it is not needed to be saved anywhere.
        /// </summary>
        private static readonly string NullValue_ValueName = "NullValue";

        /// <summary>
        /// Software string.
        /// </summary>
        private static readonly string Software_Name = "software";

        /// <summary>
        /// Software\Wow6432Node string.
        /// </summary>
        private static readonly string Software_Wow6432Node_Name = @"software\wow6432node";

        /// <summary>
        /// FingerPrint key string.
        /// </summary>
        private static readonly string FingerPrint_Name = "FingerPrint";

        /// <summary>
        /// Performs cloning of CCC Default keys to the given root.
        /// </summary>
        internal static void CloneCCCDefaults()
        {
            //Clone One registry
            CloneOneRegistryKey(CCCRootRegistry + Default_KeyName + BackSlash_Name, CCCRootRegistry, CheckForceCopy());
        }

        #region KeysToBeRemoved

        /// <summary>
        /// Removes boolean keys and other items (not string, no alowed operation as of now)
        /// and sets pairs of items like: KeyPath123:KeyName456 and value inside.
        /// Values inside indicate absolute paths where KeyPath key shoould be found.
        /// KeyName must be deleted.
        /// </summary>
        internal static void ProcessKeysToBeRemoved()
        {
            //Settings
            ProcessOneTypeKeyToBeRemoved(CCCRootRegistry + KeysToBeRemoved_Name + BackSlash_Name + Settings_Name);

            //Dimissables
            ProcessOneTypeKeyToBeRemoved(CCCRootRegistry + KeysToBeRemoved_Name + BackSlash_Name + Dismissables_Name);
        }

        /// <summary>
        /// Processes one type key of registry values to be removed (e.g. Dismissables and/or Settings keys).
        /// </summary>
        /// <param name="SourceRemoveRoot">Delete data from this registry location.</param>
        internal static void ProcessOneTypeKeyToBeRemoved(string SourceRemoveRoot)
        {
            // Every registry failure is swallowed, so a partly processed list leaves the earlier
            // deletions in place and the caller is never told.
            try
            {
                // If 64bit, replace software with software\Wow6432Node
                // IntPtr.Size is 8 only in a 64-bit process, so a 32-bit process on a 64-bit
                // system keeps the plain path and relies on registry redirection instead.
                if (8 == IntPtr.Size)
                {
                    //*Small* mod (replace Software with Software\Wow6432Node)
                    SourceRemoveRoot = SourceRemoveRoot.ToLower(CultureInfo.InvariantCulture);
                    if (!SourceRemoveRoot.Contains(Software_Wow6432Node_Name))
                    {
                        // Replace swaps every occurrence of "software", so any later path segment
                        // containing that text is rewritten too. The path is lowercased first
                        // because the match is case-sensitive.
                        SourceRemoveRoot = SourceRemoveRoot.Replace(Software_Name.ToLower(CultureInfo.InvariantCulture), Software_Wow6432Node_Name.ToLower(CultureInfo.InvariantCulture));
                    }
                }

                //Open the child sub-key
                using (Microsoft.Win32.RegistryKey sourceRemoveKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(SourceRemoveRoot))
                // A missing KeysToBeRemoved subkey means there is nothing to remove, and that is
                // not an error.
                if (sourceRemoveKey != null)
                {
                    //the very first thing to do is to get the values (pairs of names)
                    foreach (string valueName in sourceRemoveKey.GetValueNames())
                    {
                        // Only string values are treated as removal entries; other kinds are left
                        // alone.
                        if (Microsoft.Win32.RegistryValueKind.String == sourceRemoveKey.GetValueKind(valueName))
                        {
                            //ValueName is pair of KeyPath and KeyName
                            string[] valueNameSplit = valueName.Split(Colon_Name);
                            // Names with no colon or with more than one colon are skipped. Only
                            // the part after the colon is used, as the value name to delete.
                            if (2 == valueNameSplit.Length)
                            {
                                object nullValue = NullValue_ValueName;
                                object valueOfValuePairsKey = sourceRemoveKey.GetValue(valueName, nullValue);
                                // Reference comparison against the sentinel object: a missing
                                // value returns this same instance, while a stored value is a
                                // different object even if its text matches.
                                if (valueOfValuePairsKey != nullValue)
                                {
                                    string givenPath = (string)valueOfValuePairsKey;

                                    // The key is opened writable because DeleteValue needs write
                                    // access; opening it read-only would make the delete throw
                                    // UnauthorizedAccessException.
                                    using (Microsoft.Win32.RegistryKey subKeyKeyPath = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(givenPath, true))
                                    if (subKeyKeyPath != null)
                                    {
                                        // This will do nothing if value does not exist - error is not thrown
                                        subKeyKeyPath.DeleteValue(valueNameSplit[1], false);
                                    }
                                }
                            }
                        }
                    }
                }

                //Everything is removed!
            }
            catch (ArgumentNullException)
            {
            }
            catch (SecurityException)
            {
            }
            catch (ArgumentException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (System.IO.IOException)
            {
            }
        }
        #endregion KeysToBeRemoved

        /// <summary>
        /// Clones one part of CCC registry.
        /// </summary>
        /// <param name="source">Copy from this registry location.</param>
        /// <param name="destination">Copy to this registry location.</param>
        /// <param name="forceCopy">Copy always (regardless of key existance in destination).</param>
        internal static void CloneOneRegistryKey(string source, string destination, bool forceCopy)
        {
            // Errors are swallowed, and any exception stops the rest of the recursion, so a
            // failure can leave the user copy partly cloned.
            try
            {
                // If 64bit, replace software with software\Wow6432Node
                // Only the HKLM source path is redirected into Wow6432Node. The HKCU destination
                // path is used unchanged.
                if (8 == IntPtr.Size)
                {
                    //*Small* mod (replace Software with Software\Wow6432Node)
                    source = source.ToLower(CultureInfo.InvariantCulture);
                    if (!source.Contains(Software_Wow6432Node_Name))
                    {
                        source = source.Replace(Software_Name.ToLower(CultureInfo.InvariantCulture), Software_Wow6432Node_Name.ToLower(CultureInfo.InvariantCulture));
                    }
                }

                //Open the child sub-key
                Microsoft.Win32.RegistryKey sourceKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(source);
                // If the machine-wide defaults are absent, nothing is created under HKCU.
                if (sourceKey != null)
                {
                    //Open or create the destination wow6432nod sub-key
                    using (sourceKey)
                    using (Microsoft.Win32.RegistryKey destinationKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(destination))
                    {
                        // Both lists are read before any writes, so the values and subkeys are
                        // taken from a single point in time.
                        string[] valueNames = sourceKey.GetValueNames();
                        string[] subKeyNames = sourceKey.GetSubKeyNames();

                        //first copy all the values
                        for (int i = 0; i < valueNames.Length; ++i)
                        {
                            string valueName = valueNames[i];
                            // The unnamed default value has an empty name and is never copied.
                            if (!string.IsNullOrEmpty(valueName))
                            {
                                //Copy values only if not exist. Copy always only if forceCopy
                                object nullValue = NullValue_ValueName;
                                // The sentinel is compared by reference, so only the exact object
                                // passed as the default marks a missing value; a stored string
                                // "NullValue" still counts as present. Without forceCopy, existing
                                // user values are never overwritten.
                                if (nullValue == destinationKey.GetValue(valueName, nullValue) || forceCopy)
                                {
                                    destinationKey.SetValue(valueName, sourceKey.GetValue(valueName));
                                }
                            }
                        }

                        //now recursively clone each subkey
                        string sourceValid = source;
                        string destinationValid = destination;
                        // A trailing backslash is added so that "a" + "b" becomes "a\b". The
                        // initial source already ends with one, and the destination root does too.
                        if (!sourceValid.EndsWith(BackSlash_Name))
                        {
                            sourceValid += BackSlash_Name;
                        }

                        if (!destinationValid.EndsWith(BackSlash_Name))
                        {
                            destinationValid += BackSlash_Name;
                        }

                        for (int i = 0; i < subKeyNames.Length; ++i)
                        {
                            string subKeyName = subKeyNames[i];
                            if (!string.IsNullOrEmpty(subKeyName))
                            {
                                string perTurnSource = sourceValid + subKeyName;
                                string perTurnDestination = destinationValid + subKeyName;
                                // forceCopy is passed down, so one fingerprint decision covers the
                                // whole tree.
                                CloneOneRegistryKey(perTurnSource, perTurnDestination, forceCopy);
                            }
                        }
                    }
                }

                //Everything is cloned!
            }
            catch (ArgumentNullException)
            {
            }
            catch (SecurityException)
            {
            }
            catch (ArgumentException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (System.IO.IOException)
            {
            }
        }

        /// <summary>
        /// Check whether there is a FingerPrint difference between the two CCC Default registry subkeys.
        /// </summary>
        /// <returns>true if there is a FingerPrint difference, else false</returns>
        private static bool CheckForceCopy()
        {
            // Any failure or missing data leaves false, so a failure only causes values that are
            // missing to be copied.
            bool retVal = false;

            try
            {
                string source = CCCRootRegistry + Default_KeyName;
                string destination = CCCRootRegistry;

                // If 64bit, replace software with software\Wow6432Node
                if (8 == IntPtr.Size)
                {
                    //*Small* mod (replace Software with Software\Wow6432Node)
                    source = source.ToLower(CultureInfo.InvariantCulture);
                    if (!source.Contains(Software_Wow6432Node_Name))
                    {
                        source = source.Replace(Software_Name.ToLower(CultureInfo.InvariantCulture), Software_Wow6432Node_Name.ToLower(CultureInfo.InvariantCulture));
                    }
                }

                //Open the child source sub-key
                Microsoft.Win32.RegistryKey sourceKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(source);
                if (sourceKey != null)
                {
                    //Open the destination subkey in HKCU
                    using (sourceKey)
                    using (Microsoft.Win32.RegistryKey destinationKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(destination))
                    {
                        string sourceFingerPrint = sourceKey.GetValue(FingerPrint_Name) as string;
                        // Without a source fingerprint there is never a forced copy.
                        if (sourceFingerPrint != null)
                        {
                            string destFingerPrint = destinationKey.GetValue(FingerPrint_Name) as string;
                            {
                                // A missing user fingerprint forces the copy. The comparison
                                // ignores case, so "ABC" and "abc" match, and the fingerprint
                                // value is itself copied, so later runs stop forcing.
                                if (destFingerPrint == null || !sourceFingerPrint.Equals(destFingerPrint, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    retVal = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (ArgumentNullException)
            {
            }
            catch (SecurityException)
            {
            }
            catch (ArgumentException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (System.IO.IOException)
            {
            }

            return retVal;
        }
    }
}
