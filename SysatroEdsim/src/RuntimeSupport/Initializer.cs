namespace RuntimeSupport
{
    internal class Initializer
    {
        /// <summary>
        /// Body is empty, so callers get no setup or side effect.
        /// </summary>
        internal static void Initialize()
        {
        }

        private static bool isInitialized;

        internal static void Configure(string value)
        {
        }
    }
}
