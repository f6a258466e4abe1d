using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace PRIRETIA.ACE.CLI.Foundation
{
    /// <summary>
    /// The components listed in Manifest.xml beside CCC.exe.
    /// </summary>
    public sealed class XManifest
    {
        private static readonly string Manifest_FileName = "Manifest.xml";

        private readonly string Path_;

        private XManifest(string path)
        {
            Path_ = path;
            Components = new XComponents();
        }

        public XComponents Components { get; private set; }

        /// <summary>
        /// Returns null when there is no manifest file.
        /// </summary>
        public static XManifest NewXManifest()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Manifest_FileName);

            return File.Exists(path) ? new XManifest(path) : null;
        }

        public void ReadManifest()
        {
            foreach (XElement component in XDocument.Load(Path_).Descendants("Component"))
            {
                Components.Add(new XComponentBase { Name = (string)component.Attribute("Name") });
            }
        }
    }

    public sealed class XComponents : List<XComponentBase>
    {
        /// <summary>
        /// Returns the component whose name equals name ignoring case, else null.
        /// </summary>
        public XComponentBase Find(string name)
        {
            return Find(xc => string.Equals(xc.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
