/*
 * Message event type with data, origin and posts fields that the constructor leaves null.
 */
namespace Network
{
    public class MessageEvent
    {
        readonly object data;
        readonly string origin;
        readonly object posts;

        public MessageEvent()
        {
        }
    }
}
