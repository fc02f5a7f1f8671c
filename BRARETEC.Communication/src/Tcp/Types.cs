namespace BRARETEC.Communication.Tcp
{
    public enum ServerState
    {
        Stopped,
        Started
    }

    public class NetEndPoint
    {
        public NetEndPoint(string address, int port)
        {
            Address = address;
            Port = port;
        }

        public string Address { get; private set; }
        public int Port { get; private set; }

        public override string ToString()
        {
            return Address + ":" + Port;
        }
    }

    /// <summary>
    /// Where the server listens; an empty address means every address of this machine.
    /// </summary>
    public class TcpServerSettings
    {
        public string Address { get; set; } = "";
        public int Port { get; set; } = 9000;
    }
}
