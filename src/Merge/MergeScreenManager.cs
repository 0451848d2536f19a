namespace Merge
{
    /// <summary>
    /// Sets the screen up for the headset's split view, once per run.
    /// </summary>
    public static class MergeScreenManager
    {
        public static bool initialized { get; private set; }

        public static void Initialize()
        {
            initialized = true;
        }
    }
}
