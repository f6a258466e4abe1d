/*
 * xUnit tests run the controller's entry point against the real current-user and machine registry
 * and check its console output, exit code and registry effects. Each test class instance wipes the
 * PRIRETIA keys before and after a test, and parallel runs are disabled because every test shares
 * the registry, the console and Environment.ExitCode. Start captures stdout and stderr, runs Main
 * on its own thread and flushes and drops Mono's registry cache on both sides of the run.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;

using Microsoft.Win32;
using Xunit;

using PRIRETIA.ACE.CCC.Implementation;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PRIRETIA.ACE.CCC.Tests
{
    public class CCCTests : IDisposable
    {
        private const string UserRoot = @"Software\PRIRETIA\ACE\";
        private const string MachineDefault = @"Software\Wow6432Node\PRIRETIA\ACE\Default";

        private string Error_;

        /// <summary>
        /// xUnit builds a new instance for each test, so calling Dispose here clears anything a
        /// previous or aborted run left behind.
        /// </summary>
        public CCCTests()
        {
            Dispose();
        }

        public void Dispose()
        {
            FreshRegistry();
            // Passing false means a missing tree is not an error, so a clean registry is fine.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\PRIRETIA", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Wow6432Node\PRIRETIA", false);
        }

        private string Start(params string[] args)
        {
            TextWriter output = Console.Out, error = Console.Error;
            StringWriter outCapture = new StringWriter(), errCapture = new StringWriter();
            Console.SetOut(outCapture);
            Console.SetError(errCapture);
            // Reset so the assertion sees only this run's exit code, not one left by an earlier
            // start.
            Environment.ExitCode = 0;
            // Dropping the cache here lets Main see the keys a test has just set.
            FreshRegistry();
            try
            {
                OnNewThread(() => PRIRETIA.ACE.CCC.Implementation.CCC.Main(args));
            }
            finally
            {
                // Runs in finally so the console is restored even when Main throws.
                FreshRegistry();
                Console.SetOut(output);
                Console.SetError(error);
            }
            Error_ = errCapture.ToString();
            // Trimmed so the newline after the printed component line does not matter in the
            // comparisons.
            return outCapture.ToString().Trim();
        }

        /// <summary>
        /// Mono's registry caches each key that it opens, once per spelling of its path, and keeps
        /// deleted ones; the cache is saved and dropped so that each start sees the registry as a
        /// new process would.
        /// </summary>
        private static void FreshRegistry()
        {
            Type handlers = typeof(RegistryKey).Assembly.GetType("Microsoft.Win32.KeyHandler");
            MethodInfo flush = handlers.GetMethod("Flush", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            foreach (string name in new[] { "dir_to_handler", "key_to_handler" })
            {
                // Both static tables are cleared, since a key may be cached under either one.
                Hashtable table = (Hashtable)handlers.GetField(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                foreach (object handler in table.Values)
                {
                    // Each cached handler is flushed before the table is cleared, so values
                    // written by the run reach storage and are not lost with the cache.
                    flush.Invoke(handler, null);
                }
                table.Clear();
            }
        }

        /// <summary>
        /// Mono keeps a named mutex while the thread that took it lives, so each start runs on a
        /// thread of its own, as it would in a process of its own.
        /// </summary>
        private static void OnNewThread(ThreadStart start)
        {
            Thread thread = new Thread(start);
            thread.Start();
            thread.Join();
        }

        private static void Set(RegistryKey root, string path, string name, string value)
        {
            using (RegistryKey key = root.CreateSubKey(path))
            {
                key.SetValue(name, value);
            }
        }

        private static object Get(string path, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path))
            {
                return key == null ? null : key.GetValue(name);
            }
        }

        [Fact]
        public void StartResolvesComponentOrFails()
        {
            // The argument is lower case while the expected output has the manifest's spelling, so
            // lookup ignores case and the printed name is the resolved one.
            Assert.Equal("Component [Preferences]", Start("preferences"));
            Assert.Equal(0, Environment.ExitCode);

            // An unknown component prints nothing to stdout; the message goes to stderr and the
            // exit code becomes 1.
            Assert.Equal("", Start("Unknown"));
            Assert.Contains("Component [Unknown] not found.", Error_);
            Assert.Equal(1, Environment.ExitCode);

            Assert.Equal("", Start());
            Assert.Contains("Usage: CCC <component>", Error_);
            Assert.Equal(1, Environment.ExitCode);
        }

        [Fact]
        public void AliasFromClonedDefaultsResolves()
        {
            // The alias value holds a blank entry and a missing name before Information, and the
            // test expects those two to be skipped.
            Set(Registry.LocalMachine, MachineDefault + @"\Settings\CLI\Components", "info", " , Missing, Information, Preferences");

            Assert.Equal("Component [Information]", Start("info"));
        }

        [Fact]
        public void DefaultsCopyMissingAndOverwriteOnNewFingerPrint()
        {
            Set(Registry.LocalMachine, MachineDefault, "FingerPrint", "1");
            Set(Registry.LocalMachine, MachineDefault, "Kept", "machine");
            Set(Registry.LocalMachine, MachineDefault, "Missing", "machine");
            // Matching fingerprints: a value the user already has stays, and one only the machine
            // has is copied.
            Set(Registry.CurrentUser, UserRoot, "FingerPrint", "1");
            Set(Registry.CurrentUser, UserRoot, "Kept", "user");

            Start("Information");
            Assert.Equal("user", Get(UserRoot, "Kept"));
            Assert.Equal("machine", Get(UserRoot, "Missing"));

            // With a new fingerprint, the machine defaults overwrite the user's own values.
            Set(Registry.LocalMachine, MachineDefault, "FingerPrint", "2");
            Start("Information");
            Assert.Equal("machine", Get(UserRoot, "Kept"));
        }

        [Fact]
        public void KeysToBeRemovedDeleteListedValues()
        {
            string removals = @"Software\Wow6432Node\PRIRETIA\ACE\KeysToBeRemoved\Settings";
            string components = UserRoot + @"Settings\CLI\Components";
            // Only the entry whose name carries the CLI: prefix is expected to delete the user
            // value; the unprefixed one leaves its value in place.
            Set(Registry.LocalMachine, removals, "CLI:old", components);
            Set(Registry.LocalMachine, removals, "kept", components);
            Set(Registry.CurrentUser, components, "old", "Information");
            Set(Registry.CurrentUser, components, "kept", "Information");

            Start("Information");
            Assert.Null(Get(components, "old"));
            Assert.Equal("Information", Get(components, "kept"));
        }

        [Fact]
        public void SkinsAreRecordedOnce()
        {
            // A random folder keeps runs from meeting each other's files.
            string temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string branding = Path.Combine(temp, "Branding"), skins = Path.Combine(temp, "Skins");
            // Blue exists in both packages, and Two holds two skin files, to test which copy wins
            // and what a folder with several files records.
            foreach (string file in new[] { @"Branding/Skins/Blue/Blue.uis", @"Skins/Blue/Blue.uis", @"Skins/Green/Green.uis", @"Skins/Two/a.uis", @"Skins/Two/b.uis" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(temp, file)));
                File.WriteAllText(Path.Combine(temp, file), "");
            }
            Set(Registry.CurrentUser, UserRoot + @"Settings\Packages", "Branding", branding);
            Set(Registry.CurrentUser, UserRoot + @"Settings\Packages", "Skins", skins);

            Start("Information");
            string blueRoot = (string)Get(UserRoot + @"Skins\Blue", "SkinRoot");
            // Blue's root lies under the Branding package, so its copy is recorded and the one
            // under Skins is not.
            Assert.StartsWith(branding, blueRoot);
            Assert.Equal("Blue", Get(UserRoot + @"Skins\Blue", "SkinName"));
            // Root and file joined must name an existing file, so SkinFile is stored relative to
            // SkinRoot.
            Assert.True(File.Exists(blueRoot + Get(UserRoot + @"Skins\Blue", "SkinFile")));
            Assert.Equal(skins, Get(UserRoot + @"Skins\Green", "SkinRoot"));
            Assert.Null(Registry.CurrentUser.OpenSubKey(UserRoot + @"Skins\a"));

            // A skin added after the first run is not recorded by a second run.
            Directory.CreateDirectory(Path.Combine(skins, "Red"));
            File.WriteAllText(Path.Combine(skins, "Red", "Red.uis"), "");
            Start("Information");
            Assert.Null(Registry.CurrentUser.OpenSubKey(UserRoot + @"Skins\Red"));
            Directory.Delete(temp, true);
        }

        [Fact]
        public void SecondCopyIsRefused()
        {
            // The name is held on the test thread, and Start runs Main on another thread, so Main
            // sees the component as running.
            SingleInstance running = new SingleInstance("PRIRETIA.ACE.CCC.Preferences");
            Assert.Equal("", Start("Preferences"));
            Assert.Contains("Component [Preferences] is already running.", Error_);
            Assert.Equal(1, Environment.ExitCode);

            // Copies that wait take the component in turn once the running copy ends.
            int waited = 0;
            // Both waiters must have constructed their SingleInstance before the running one is
            // released, or a late one could take the name without waiting.
            CountdownEvent opened = new CountdownEvent(2);
            ThreadStart waiter = () =>
            {
                using (SingleInstance waiting = new SingleInstance("PRIRETIA.ACE.CCC.Preferences"))
                {
                    opened.Signal();
                    // A waiter counts only when Wait(1000) returns true.
                    if (waiting.Wait(1000))
                    {
                        Interlocked.Increment(ref waited);
                    }
                }
            };
            Thread first = new Thread(waiter), second = new Thread(waiter);
            first.Start();
            second.Start();
            opened.Wait();
            running.Dispose();
            first.Join();
            second.Join();
            // Both waiters got their turn.
            Assert.Equal(2, waited);
            // Once every holder is disposed, a new start takes the name again.
            Assert.Equal("Component [Preferences]", Start("Preferences"));
        }
    }
}
