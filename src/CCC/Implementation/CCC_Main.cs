using System;

using PRIRETIA.ACE.Common;
using PRIRETIA.ACE.LOG.Foundation;
using PRIRETIA.ACE.CLI.Foundation;

namespace PRIRETIA.ACE.CCC.Implementation
{
    /// <summary>
    /// Main controller: prepares the user's registry, resolves the component named on the command
    /// line and lets one copy of it run at a time.
    /// </summary>
    internal sealed class CCC_Main : ICCCInternal
    {
        private readonly String[] Args_;
        private XManifest XManifest_;

        internal CCC_Main(String[] args)
        {
            Args_ = args;
        }

        public XManifest GetXManifest()
        {
            return XManifest_;
        }

        internal void Run()
        {
            if (Args_.Length == 0)
            {
                LogMessages.LogError("Usage: CCC <component>");
                Environment.ExitCode = 1;
                return;
            }

            // The aliases are read from the user's settings, so the defaults are cloned first.
            CCCRegistry.CloneCCCDefaults();
            CCCRegistry.ProcessKeysToBeRemoved();
            CCCSkins.PopulateSkinRegistry();

            XManifest_ = Manifest.GetXManifest();

            string name = Args_[0];
            XComponentBase component;
            if (!Manifest.BuildTree(ref name, XManifest_, out component))
            {
                LogMessages.LogError("Component [" + name + "] not found.");
                Environment.ExitCode = 1;
                return;
            }

            using (SingleInstance instance = new SingleInstance("PRIRETIA.ACE.CCC." + name))
            {
                if (!instance.IsSingleInstance)
                {
                    LogMessages.LogError("Component [" + name + "] is already running.");
                    Environment.ExitCode = 1;
                    return;
                }

                Console.WriteLine("Component [" + name + "]");
            }
        }
    }
}
