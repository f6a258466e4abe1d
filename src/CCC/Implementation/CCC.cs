/*
 * Program entry point: builds a CCC_Main from the command-line arguments, then runs it.
 */
using System;

using PRIRETIA.ACE.MOM.Foundation;

using PRIRETIA.ACE.LOG.Foundation;

using PRIRETIA.ACE.CLI.Foundation;


namespace PRIRETIA.ACE.CCC.Implementation 
{
    public static class CCC
    {
        public static void Main(String[] args)
        {
            CCC_Main ccc = new CCC_Main(args);

            ccc.Run();
        }
    }
}
