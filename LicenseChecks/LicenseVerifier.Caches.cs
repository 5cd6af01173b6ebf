namespace LicenseChecks
{
    internal partial class LicenseVerifier
    {
        /// <summary>
        /// The decrypted resource and the assembly's bytes, each filled once by
        /// VerifyEmbeddedLicense; empty arrays until then.
        /// </summary>
        private static byte[] decryptedResource = new byte[0];
        private static byte[] assemblyBytes = new byte[0];
    }
}
