namespace DALVERO.Core
{
    /// <summary>
    /// The settings that the build pipeline writes for this build.
    /// </summary>
    public class GeneratedBuildData
    {
        public class AndroidData
        {
            /// <summary>
            /// True when the content ships in a separate OBB expansion file.
            /// </summary>
            public bool isSplitToObb;
        }

        public static GeneratedBuildData instance = new GeneratedBuildData();

        public AndroidData androidData = new AndroidData();
    }
}
