namespace MetadataResolution
{
    using RuntimeSupport;
    using System;

    internal class TokenResolver
    {
        internal static RuntimeTypeHandle GetTypeHandleFromToken(int token)
        {
            // The static constructor has set CurrentModuleHandle before this runs.
            return CurrentModuleHandle.GetRuntimeTypeHandleFromMetadataToken(token);
        }

        internal static RuntimeFieldHandle GetFieldHandleFromToken(int token)
        {
            return CurrentModuleHandle.GetRuntimeFieldHandleFromMetadataToken(token);
        }

        internal static ModuleHandle CurrentModuleHandle;

        public TokenResolver()
        {
            Initializer.Initialize();
        }

        static TokenResolver()
        {
            Initializer.Initialize();
            // Only the first module is used, so every token must come from it.
            CurrentModuleHandle = typeof(TokenResolver).Assembly.GetModules()[0].ModuleHandle;
        }
    }
}
