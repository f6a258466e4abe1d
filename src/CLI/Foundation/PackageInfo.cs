namespace PRIRETIA.ACE.CLI.Foundation
{
    /// <summary>
    /// An installed package; Location is its folder, or null when it is not set.
    /// </summary>
    public struct PackageInfo
    {
        public string Location;
    }
}
