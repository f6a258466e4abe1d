/*
 * Combines the ICCC, ICCCConnect and IMBRO contracts and adds access to the XManifest.
 */
using PRIRETIA.ACE.MOM.Foundation;
using PRIRETIA.ACE.LOG.Foundation;

using PRIRETIA.ACE.CLI.Foundation;

namespace PRIRETIA.ACE.CCC.Implementation
{
    public interface ICCCInternal : ICCC, ICCCConnect, IMBRO
    {
        XManifest GetXManifest();
    }

}
