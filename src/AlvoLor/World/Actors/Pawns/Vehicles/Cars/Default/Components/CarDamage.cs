namespace AlvoLor.World.Actors.Pawns.Vehicles.Cars.Default.Components
{
    /// <summary>
    /// The car's damage handling; subclasses add tools.
    /// </summary>
    public class CarDamage : CarComponent
    {
    }
}
