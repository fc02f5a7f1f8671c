/*
 * Declares serial-port callback signatures for received bytes, received objects and connection
 * state changes, each passing the sending port.
 */
using BRARETEC.Core;

namespace BRARETEC.Communication.Serial
{
    public delegate void BytesReceivedDelegateSerial(SerialPort sender, byte[] bytes);
    public delegate void ObjectReceivedDelegateSerial(SerialPort sender, object o);
    public delegate void ConnectionStateChangedDelegateSerial(SerialPort serialPort, ConnectionState state);
}
