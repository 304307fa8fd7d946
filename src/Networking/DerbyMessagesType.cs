/*
 * Holds the network message type id for contact-timer messages, as a short.
 */
namespace Derby.Networking
{
    public static class DerbyMessagesType
    {
        public const short ContactTimer = 2000;
    }
}
