/*
 * Declares listing SSIDs as strings and a status message about the last scan.
 */
using System.Collections.Generic;

namespace ENST
{
    public interface IWifiFunctions
    {
        List<string> GetSSIDs();
        string LastScanStatusMessage { get; }
    }
}
