/*
 * The other half of the shared helpers: the setup that every static constructor calls first, the
 * lookup of the protected build's hidden strings, the cipher and the IV derived from a key.
 */
namespace Protection
{
    using System.Security.Cryptography;

    partial class SharedHelpers
    {
        /// <summary>
        /// The shared setup that opens every static constructor; nothing is hidden in this source
        /// for it to restore, so it has nothing to do.
        /// </summary>
        internal static void RunSharedSetup()
        {
        }

        /// <summary>
        /// Looks up one of the protected build's hidden strings by id. They are not part of this
        /// source, so every id gives null.
        /// </summary>
        internal static string GetHiddenString(int id)
        {
            return null;
        }

        /// <summary>
        /// The symmetric cipher of the encrypt and decrypt helpers: AES with a 256-bit key and a
        /// 128-bit block in CBC mode.
        /// </summary>
        internal static SymmetricAlgorithm CreateCipher()
        {
            SymmetricAlgorithm aes = Aes.Create();
            aes.KeySize = 256;
            aes.BlockSize = 128;
            aes.Mode = CipherMode.CBC;
            return aes;
        }

        /// <summary>
        /// A 16-byte IV derived from the key's bytes: their MD5 digest.
        /// </summary>
        internal static byte[] DeriveIV(byte[] keyBytes)
        {
            using (MD5 md5 = MD5.Create())
            {
                return md5.ComputeHash(keyBytes);
            }
        }
    }
}
