/*
 * Why a session ended, passed through NetplayManager and kept in Client.DisconnectReason.
 */
namespace AlvoLor.Networking
{
    public enum DisconnectReason
    {
        None,
        AlvoLorAppRestart,
        Host,
        Kicked,
        PausedDuringGameplay
    }
}
