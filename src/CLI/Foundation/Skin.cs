namespace PRIRETIA.ACE.CLI.Foundation
{
    /// <summary>
    /// One skin: the scanned root folder, the skin's name and its file relative to the root.
    /// </summary>
    internal sealed class Skin
    {
        internal Skin(string rootName, string skinName, string fileName, bool isDefault)
        {
            RootName = rootName;
            SkinName = skinName;
            FileName = fileName;
        }

        internal string RootName { get; private set; }

        internal string SkinName { get; private set; }

        internal string FileName { get; private set; }
    }
}
