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
        internal static ModuleHandle hiBtWFfZP;

        static TokenResolver()
        {
            JGPEGLBOMCPHMHHEGANHDFOMOHFPHPEGAOHI();
            // Only the first module is used, so a token from any other module of the assembly will
            // not resolve here.
            hiBtWFfZP = typeof(TokenResolver).Assembly.GetModules()[0].ModuleHandle;
        }

        internal static RuntimeTypeHandle e53w34m968awCm9P85taUZe(int token)
        {
            return hiBtWFfZP.GetRuntimeTypeHandleFromMetadataToken(token);
        }

        internal static RuntimeFieldHandle q3oMVe54wE47w4v68C7s2I(int token)
        {
            return hiBtWFfZP.GetRuntimeFieldHandleFromMetadataToken(token);
        }
    }
}
