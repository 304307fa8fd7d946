using AlvoLor.World.Controlling;

namespace AlvoLor.World.Actors.Pawns
{
    /// <summary>
    /// An actor that a controller can possess.
    /// </summary>
    public class Pawn : Actor
    {
        public Controller Controller { get; internal set; }
    }
}
