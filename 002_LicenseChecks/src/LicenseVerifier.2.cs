namespace LicenseChecks
{
    internal partial class LicenseVerifier
    {
        /// <summary>
        /// The decrypted resource and the assembly's bytes, each filled once by
        /// VerifyEmbeddedLicense; empty arrays until then.
        /// </summary>
        private static byte[] DfZ6H8A1W = new byte[0];
        private static byte[] TUn1PbMML = new byte[0];
    }
}
