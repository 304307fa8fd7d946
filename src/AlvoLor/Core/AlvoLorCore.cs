namespace AlvoLor.Core
{
    public static class AlvoLorCore
    {
        /// <summary>
        /// True once the application has started quitting.
        /// </summary>
        public static bool IsShuttingDown { get; set; }
    }
}
