/*
 * Pairs a signal id with a type id in two public int fields.
 */
namespace Network
{
    public class NetworkSignalInfo
    {
        public int signalId;
        public int typeId;

        public NetworkSignalInfo()
        {
        }
    }
}
