namespace AlvoLor.Networking
{
    /// <summary>
    /// What a client knows of the server's settings.
    /// </summary>
    public class ServerInfo
    {
        public bool IsPrivate;
        public int MaxPlayers;
    }
}
