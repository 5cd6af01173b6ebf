/*
 * Decrypts an embedded resource once and caches it in decryptedResource, and fills assemblyBytes
 * once from the assembly. Both caches then persist across calls. Each call reads a four-byte index
 * from the decrypted data at offset and reports whether assemblyBytes holds 128 at that index.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace LicenseChecks
{
    internal partial class LicenseVerifier
    {
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool VerifyEmbeddedLicense(int offset)
        {
            // A zero-length array means the data has not been decrypted yet, so later calls skip
            // this block. The field must start as a non-null array.
            if (decryptedResource.Length == 0)
            {
                Assembly executingAssembly = typeof(LicenseVerifier).Assembly;
                BinaryReader binaryReader = new BinaryReader(executingAssembly.GetManifestResourceStream("77006cb0-bbf3-4ec8-bc4f-e352e1a0b184"));
                binaryReader.BaseStream.Position = 0L;
                byte[] encrypted = binaryReader.ReadBytes((int)binaryReader.BaseStream.Length);

                byte[] key = new byte[32]; // key placeholder
                byte[] iv = new byte[16]; // IV placeholder

                byte[] publicKeyToken = typeof(LicenseVerifier).Assembly.GetName().GetPublicKeyToken();
                if (publicKeyToken != null && publicKeyToken.Length > 0)
                {
                    // Writes the first eight token bytes into the odd IV positions 1, 3, …, 15 and
                    // leaves the even positions unchanged. For example, i = 7 writes iv[15].
                    for (int i = 0; i < 8; i++)
                    {
                        iv[i * 2 + 1] = publicKeyToken[i];
                    }
                }

                SymmetricAlgorithm symmetricAlgorithm = Protection.SharedHelpers.CreateCipher();
                symmetricAlgorithm.Mode = CipherMode.CBC;
                ICryptoTransform transform = symmetricAlgorithm.CreateDecryptor(key, iv);
                MemoryStream memoryStream = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
                cryptoStream.Write(encrypted, 0, encrypted.Length);
                // Processes the last block and its padding; without this call the final block
                // would be missing from the output.
                cryptoStream.FlushFinalBlock();
                decryptedResource = memoryStream.ToArray();
                memoryStream.Close();
                cryptoStream.Close();
                binaryReader.Close();
            }

            if (assemblyBytes.Length == 0)
            {
                object assemblyPath = Protection.SharedHelpers.GetAssemblyPath(typeof(LicenseVerifier).Assembly);
                assemblyBytes = Protection.SharedHelpers.ReadAllBytes(assemblyPath.ToString());
            }

            int index = 0;
            try
            {
                byte[] bytes = new byte[4];
                bytes[0] = decryptedResource[offset];
                bytes[1] = decryptedResource[offset + 1];
                bytes[2] = decryptedResource[offset + 2];
                bytes[3] = decryptedResource[offset + 3];
                // Uses the machine's byte order, so on a little-endian machine bytes 05 00 00 00
                // give index 5. If offset is out of range, the catch leaves index at 0.
                index = BitConverter.ToInt32(bytes, 0);
            }
            catch
            {
            }

            try
            {
                // An index out of range is caught and the method falls through to false. Only the
                // exact value 128 returns true.
                if (assemblyBytes[index] == 128)
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }
    }
}
