/*
 * Chooses how steering is read: the default scheme or device tilt through the accelerometer.
 */
namespace Derby.Input
{
    public enum SteerInputMode
    {
        Default,
        Accelerometer
    }
}
