/*
 * Turns metadata tokens into runtime type and field handles. The static constructor runs the
 * shared setup first and then caches one module handle, so both resolvers look up every token only
 * in that module.
 */
namespace Protection
{
    using System;
    using System.Security.Cryptography;
    using static Protection.SharedHelpers;

    internal class TokenResolver {
        internal static ModuleHandle FirstModuleHandle;

        static TokenResolver()
        {
            RunSharedSetup();
            // Only the first module is used, so a token from any other module of the assembly will
            // not resolve here.
            FirstModuleHandle = typeof(TokenResolver).Assembly.GetModules()[0].ModuleHandle;
        }

        internal static RuntimeTypeHandle ResolveTypeHandle(int token)
        {
            return FirstModuleHandle.GetRuntimeTypeHandleFromMetadataToken(token);
        }

        internal static RuntimeFieldHandle ResolveFieldHandle(int token)
        {
            return FirstModuleHandle.GetRuntimeFieldHandleFromMetadataToken(token);
        }
    }
}
