namespace PRIRETIA.ACE.CLI.Foundation
{
    /// <summary>
    /// A named manifest element.
    /// </summary>
    public class XCommon
    {
        public string Name { get; set; }
    }
}
