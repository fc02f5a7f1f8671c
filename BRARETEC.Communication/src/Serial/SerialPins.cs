/*
 * Enumerates four serial control lines; the members take the default values zero through three.
 */
using System.IO.Ports;
using BRARETEC.Core;

namespace BRARETEC.Communication.Serial
{
    public enum SerialPins
    {
        DataSetReady,
        ClearToSend,
        DataCarrierDetect,
        DataTerminalReady
    }
}
