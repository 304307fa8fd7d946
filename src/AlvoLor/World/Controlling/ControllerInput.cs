namespace AlvoLor.World.Controlling
{
    /// <summary>
    /// One input axis, -1..1.
    /// </summary>
    public class InputAxis
    {
        public float Value;
    }

    /// <summary>
    /// What a controller asks of its pawn: steer (MoveX), throttle/brake (MoveY), boost (Speed).
    /// </summary>
    public class ControllerInput
    {
        public readonly InputAxis MoveX = new InputAxis();
        public readonly InputAxis MoveY = new InputAxis();
        public bool Speed;

        public void Reset()
        {
            MoveX.Value = 0f;
            MoveY.Value = 0f;
            Speed = false;
        }
    }
}
