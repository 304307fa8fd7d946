namespace AlvoLor.Tools
{
    public static class AngleTools
    {
        /// <summary>
        /// Maps an angle in degrees to the range -180..180, e.g. 270 gives -90.
        /// </summary>
        public static float SignAngle(this float angle)
        {
            angle %= 360f;
            if (angle > 180f)
                angle -= 360f;
            else if (angle < -180f)
                angle += 360f;
            return angle;
        }
    }
}
