/*
 * Lists six car stats, numbered from zero in declared order.
 */
namespace Derby.Garage.Tuning
{
    public enum CarStatType
    {
        TopSpeed,
        Acceleration,
        Handling,
        Health,
        Weight,
        Nitro
    }
}
