namespace PRIRETIA.ACE.CLI.Foundation
{
    /// <summary>
    /// Public controller interface.
    /// </summary>
    public interface ICCCConnect
    {
    }
}
