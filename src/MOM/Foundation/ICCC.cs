namespace PRIRETIA.ACE.MOM.Foundation
{
    /// <summary>
    /// Public controller interface.
    /// </summary>
    public interface ICCC
    {
    }
}
