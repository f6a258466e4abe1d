namespace PRIRETIA.ACE.CLI.Foundation
{
    /// <summary>
    /// A component listed in the manifest.
    /// </summary>
    public class XComponentBase : XCommon
    {
    }
}
