namespace Next.Network
{
    /// <summary>
    /// Host and port for a socket connection. The port is kept as text because it is only
    /// concatenated into the URL.
    /// </summary>
    public class ConnectionOptions
    {
        public string hostname;
        public string port;
    }
}
