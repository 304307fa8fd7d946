namespace AlvoLor.World.Actors.Pawns.Vehicles.Cars.Default.Components
{
    /// <summary>
    /// The car's looks; subclasses add effects.
    /// </summary>
    public class CarVisuals : CarComponent
    {
    }
}
