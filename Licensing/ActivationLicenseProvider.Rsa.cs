/*
 * Implements RSA on its own big-integer type instead of the framework's key classes. RsaKey stores
 * the modulus, public exponent and private parts as BigNumber, reads them from the RSA XML format
 * through ReadXmlValue or from RSAParameters, and signs or verifies either raw data or a ready
 * hash, padding blocks with PadData and comparing bytes with CompareBytes. BigNumber is an
 * unsigned multi-word integer held in a uint array with a separate length, with operators for
 * arithmetic, shifts and comparison plus ModInverse and ModPow. Reducer keeps a modulus and a
 * constant derived from it for repeated reduction, and Kernel holds the word-level add, subtract,
 * divide, shift, multiply, gcd and inverse routines the operators use.
 */
using System.Runtime.CompilerServices;

namespace Licensing
{
    internal partial class ActivationLicenseProvider
    {
        /// <summary>
        /// Derives from System.Security.Cryptography.RSA, so it can be used wherever an RSA object
        /// is expected while doing its arithmetic with BigNumber.
        /// </summary>
        internal class RsaKey : System.Security.Cryptography.RSA
        {
            /// <summary>
            /// KeyType holds one of these two values, telling whether only the public parts or also
            /// the private parts are loaded.
            /// </summary>
            private const int KeyTypePublic = 1;
            private const int KeyTypePrivate = 2;

            /// <summary>
            /// A fixed 18-byte sequence set once in the static constructor; as one shared array,
            /// writing into it would change it for every RsaKey.
            /// </summary>
            internal static byte[] DigestInfoPrefix;

            internal int KeyType;

            /// <summary>
            /// Modulus and Exponent form the public key; D, P, Q, DP, DQ and InverseQ follow the
            /// RSAParameters meaning, so DP = D mod (P-1), DQ = D mod and InverseQ is Q's
            /// inverse mod P. With P = 61, Q = 53, Exponent = 17: Modulus = 3233, D = 2753, DP =
            /// 53, DQ = 49, InverseQ = 38.
            /// </summary>
            internal ActivationLicenseProvider.BigNumber Modulus;

            internal ActivationLicenseProvider.BigNumber Exponent;

            internal ActivationLicenseProvider.BigNumber D;

            internal ActivationLicenseProvider.BigNumber P;

            internal ActivationLicenseProvider.BigNumber Q;

            internal ActivationLicenseProvider.BigNumber DP;

            internal ActivationLicenseProvider.BigNumber DQ;

            internal ActivationLicenseProvider.BigNumber InverseQ;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public RsaKey() : this(1024)
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public RsaKey(int size)
            {
                LegalKeySizesValue = new[] { new System.Security.Cryptography.KeySizes(384, 16384, 8) };
                KeySizeValue = size;
            }

            /// <summary>
            /// The RSA XML format carries Modulus, Exponent, P, Q, DP, DQ, InverseQ and D as base64
            /// elements; a public-only key has just the first two.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void FromXmlString(string xmlString)
            {
                if (xmlString == null)
                    throw new System.ArgumentNullException("xmlString");
                Modulus = Exponent = D = P = Q = DP = DQ = InverseQ = null;
                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(new System.IO.StringReader(xmlString)))
                {
                    while (!reader.EOF)
                    {
                        // A matching ReadXmlValue has already moved the reader past its element.
                        if (!(ReadXmlValue(reader, "Modulus", "modulus", ref Modulus) || ReadXmlValue(reader, "Exponent", "exponent", ref Exponent)
                            || ReadXmlValue(reader, "P", "prime P", ref P) || ReadXmlValue(reader, "Q", "prime Q", ref Q)
                            || ReadXmlValue(reader, "DP", "exponent DP", ref DP) || ReadXmlValue(reader, "DQ", "exponent DQ", ref DQ)
                            || ReadXmlValue(reader, "InverseQ", "coefficient", ref InverseQ) || ReadXmlValue(reader, "D", "private exponent", ref D)))
                            reader.Read();
                    }
                }
                if ((object)Modulus == null || (object)Exponent == null)
                    throw new System.Security.Cryptography.CryptographicException("RSA key XML lacks Modulus or Exponent.");
                KeyType = (object)D == null ? KeyTypePublic : KeyTypePrivate;
            }

            /// <summary>
            /// RSAParameters holds each value as a big-endian byte array, most significant byte
            /// first, which must be kept in mind when converting to and from BigNumber.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void ImportParameters(System.Security.Cryptography.RSAParameters par)
            {
                if (par.Modulus == null || par.Exponent == null)
                    throw new System.Security.Cryptography.CryptographicException("RSA parameters lack Modulus or Exponent.");
                System.Func<byte[], ActivationLicenseProvider.BigNumber> big = b => b == null ? null : new ActivationLicenseProvider.BigNumber(b);
                Modulus = big(par.Modulus);
                Exponent = big(par.Exponent);
                D = big(par.D);
                P = big(par.P);
                Q = big(par.Q);
                DP = big(par.DP);
                DQ = big(par.DQ);
                InverseQ = big(par.InverseQ);
                KeyType = (object)D == null ? KeyTypePublic : KeyTypePrivate;
            }

            /// <summary>
            /// With includePrivateParameters false only Modulus and Exponent belong in the result.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override System.Security.Cryptography.RSAParameters ExportParameters(bool includePrivateParameters)
            {
                if ((object)Modulus == null)
                    throw new System.Security.Cryptography.CryptographicException("No key loaded.");
                System.Security.Cryptography.RSAParameters par = new System.Security.Cryptography.RSAParameters();
                par.Modulus = Modulus.GetBytes();
                par.Exponent = Exponent.GetBytes();
                // A public-only key leaves the private fields null even when they are asked for.
                if (!includePrivateParameters)
                    return par;
                System.Func<ActivationLicenseProvider.BigNumber, byte[]> bytes = b => (object)b == null ? null : b.GetBytes();
                par.D = bytes(D);
                par.P = bytes(P);
                par.Q = bytes(Q);
                par.DP = bytes(DP);
                par.DQ = bytes(DQ);
                par.InverseQ = bytes(InverseQ);
                return par;
            }

            /// <summary>
            /// SignData starts from the raw data and SignHash from an already computed hash, so
            /// passing data to SignHash or a hash to SignData produces a signature that will not
            /// verify.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public byte[] SignData(byte[] rgbData)
            {
                using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
                    return SignHash(md5.ComputeHash(rgbData));
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public byte[] SignHash(byte[] rgbHash)
            {
                if (rgbHash == null)
                    throw new System.ArgumentNullException("rgbHash");
                int size = (KeySize + 7) / 8;
                byte[] block = new byte[DigestInfoPrefix.Length + rgbHash.Length];
                System.Buffer.BlockCopy(DigestInfoPrefix, 0, block, 0, DigestInfoPrefix.Length);
                System.Buffer.BlockCopy(rgbHash, 0, block, DigestInfoPrefix.Length, rgbHash.Length);
                byte[] value = DecryptValue(PadData(block, size));
                // The signature always has the modulus' byte length, so short values get leading zeros.
                byte[] signature = new byte[size];
                System.Buffer.BlockCopy(value, 0, signature, size - value.Length, value.Length);
                return signature;
            }

            /// <summary>
            /// The verify pair mirrors the sign pair: VerifyData takes the original data,
            /// VerifyHash the hash of it, each with the signature bytes.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool VerifyData(byte[] rgbData, byte[] rgbSignature)
            {
                if (rgbData == null)
                    return false;
                using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
                    return VerifyHash(md5.ComputeHash(rgbData), rgbSignature);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool VerifyHash(byte[] rgbHash, byte[] rgbSignature)
            {
                if (rgbHash == null || rgbSignature == null || (object)Modulus == null)
                    return false;
                int size = (KeySize + 7) / 8;
                if (rgbSignature.Length > size || new ActivationLicenseProvider.BigNumber(rgbSignature) >= Modulus)
                    return false;
                byte[] block = new byte[DigestInfoPrefix.Length + rgbHash.Length];
                System.Buffer.BlockCopy(DigestInfoPrefix, 0, block, 0, DigestInfoPrefix.Length);
                System.Buffer.BlockCopy(rgbHash, 0, block, DigestInfoPrefix.Length, rgbHash.Length);
                byte[] expected = PadData(block, size);
                byte[] value = EncryptValue(rgbSignature);
                // The block starts with 00, which the value's minimal bytes leave out.
                return value.Length == size - 1 && CompareBytes(value, 0, expected, 1, size - 1);
            }

            /// <summary>
            /// Raw RSA operations of the base class: EncryptValue uses the public exponent and
            /// DecryptValue the private parts, e.g. with the key above 65 becomes 65^17 mod 3233 =
            /// 2790, and 2790^2753 mod 3233 gives 65 back.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override byte[] EncryptValue(byte[] rgbValue)
            {
                if ((object)Modulus == null)
                    throw new System.Security.Cryptography.CryptographicException("No key loaded.");
                return new ActivationLicenseProvider.BigNumber(rgbValue).ModPow(Exponent, Modulus).GetBytes();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override byte[] DecryptValue(byte[] rgbValue)
            {
                if (KeyType != KeyTypePrivate || (object)D == null)
                    throw new System.Security.Cryptography.CryptographicException("The key has no private parts.");
                return new ActivationLicenseProvider.BigNumber(rgbValue).ModPow(D, Modulus).GetBytes();
            }

            public override string KeyExchangeAlgorithm
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get {
                    return "RSA-PKCS1-KeyEx";
                }
            }

            public override string SignatureAlgorithm
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get {
                    return "http://www.w3.org/2000/09/xmldsig#rsa-md5";
                }
            }

            /// <summary>Gets or sets key size.</summary>
            public override int KeySize
            {
                // Key size is in bits and follows the modulus: a 3233 modulus is 12 bits, a
                // 128-byte modulus is 1024 bits.
                [MethodImpl(MethodImplOptions.NoInlining)]
                get {
                    return (object)Modulus == null ? KeySizeValue : Modulus.BitCount();
                }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set {
                    KeySizeValue = value;
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            protected override void Dispose(bool disposing)
            {
                D = P = Q = DP = DQ = InverseQ = null;
                if (KeyType == KeyTypePrivate)
                    KeyType = KeyTypePublic;
                base.Dispose(disposing);
            }

            /// <summary>
            /// Same job as the provider's static CompareBytes but with the arguments in array,
            /// offset, array, offset, count order.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private bool CompareBytes(byte[] toCompare, int toComparePosition, byte[] compare, int comparePosition, int count)
            {
                return ActivationLicenseProvider.CompareBytes(toCompare, compare, toComparePosition, comparePosition, count);
            }

            /// <summary>
            /// length is a byte count, and a block for the RSA operations must not be longer than
            /// the modulus in bytes.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal byte[] PadData(byte[] data, int length)
            {
                // PKCS#1 v1.5 block type 1: 00 01 FF .. FF 00 data, with at least eight FF bytes.
                if (data.Length > length - 11)
                    throw new System.Security.Cryptography.CryptographicException("Data too long for the key size.");
                byte[] block = new byte[length];
                block[1] = 1;
                for (int i = 2; i < length - data.Length - 1; i++)
                    block[i] = 0xFF;
                System.Buffer.BlockCopy(data, 0, block, length - data.Length, data.Length);
                return block;
            }

            /// <summary>
            /// data is passed by ref so the method can put a new BigNumber in the caller's field;
            /// the bool reports whether the element was found and read.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private bool ReadXmlValue(System.Xml.XmlReader reader, string name, string dataName, ref ActivationLicenseProvider.BigNumber data)
            {
                if (reader.NodeType != System.Xml.XmlNodeType.Element || reader.LocalName != name)
                    return false;
                try
                {
                    data = new ActivationLicenseProvider.BigNumber(System.Convert.FromBase64String(reader.ReadElementContentAsString()));
                }
                catch (System.FormatException e)
                {
                    throw new System.Security.Cryptography.CryptographicException("RSA key XML has a bad " + dataName + " value.", e);
                }
                return true;
            }

            static RsaKey()
            {
                Protection.SharedHelpers.RunSharedSetup();
                Protection.SetupHooks.TriggerSetup();
                // Assigned after the two opening calls, so the prefix exists before any signing or
                // verifying method can run.
                DigestInfoPrefix = new byte[] {
                0x30, 0x20,
                0x30, 0x0C, 0x06, 0x08, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x02, 0x00, 0x05, 0x00, 0x04, 0x10 };
            }
        }
            
        internal partial class BigNumber
        {
            /// <summary>
            /// length counts the words of data in use and is kept apart from data.Length, so the
            /// array may hold spare high words; 2^32 + 5 needs two 32-bit words, so its length is
            /// 2.
            /// </summary>
            private uint length;
            private uint[] data; 

            [MethodImpl(MethodImplOptions.NoInlining)]
            public BigNumber(BigNumber.Sign sign, uint len)
            {
                data = new uint[len == 0 ? 1 : len];
                length = (uint)data.Length;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public BigNumber(BigNumber ba)
            {
                data = (uint[])ba.data.Clone();
                length = ba.length;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public BigNumber(BigNumber ba, uint len)
            {
                data = new uint[System.Math.Max(len, ba.length)];
                System.Array.Copy(ba.data, data, ba.length);
                length = ba.length;
            }

            /// <summary>
            /// Builds a value from bytes; with the big-endian convention used by RSAParameters, the
            /// first byte is the most significant.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public BigNumber(byte[] vals)
            {
                data = new uint[vals.Length == 0 ? 1 : (vals.Length + 3) / 4];
                for (int i = 0; i < vals.Length; i++)
                    data[i >> 2] |= (uint)vals[vals.Length - 1 - i] << (8 * (i & 3));
                length = (uint)data.Length;
                Normalize();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public BigNumber(uint value)
            {
                data = new uint[] { value };
                length = 1;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public BigNumber(ulong value)
            {
                data = new uint[] { (uint)value, (uint)(value >> 32) };
                length = 2;
                Normalize();
            }

            /// <summary>
            /// The implicit conversions let int, uint and ulong literals stand wherever a BigNumber
            /// is expected, as in x % 7 or x == 0.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static implicit operator BigNumber(uint value)
            {
                return new BigNumber(value);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static implicit operator BigNumber(int value)
            {
                if (value < 0)
                    throw new System.ArgumentOutOfRangeException("value", "A BigNumber cannot be negative.");
                return new BigNumber((uint)value);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static implicit operator BigNumber(ulong value)
            {
                return new BigNumber(value);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static BigNumber operator +(BigNumber a, BigNumber rv)
            {
                return Kernel.AddSameSign(a, rv);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static BigNumber operator -(BigNumber a, BigNumber rv)
            {
                return Kernel.Subtract(a, rv);
            }

            /// <summary>
            /// A remainder is always smaller than its divisor, so the int and uint overloads return
            /// a plain number: (2^32 + 5) % 7 is 2, since 2^32 leaves 4 and 4 + 5 = 9 leaves 2.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static int operator %(BigNumber a, int value)
            {
                return (int)Kernel.DwordMod(a, (uint)value);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static uint operator %(BigNumber a, uint value)
            {
            return Kernel.DwordMod(a, value);
        }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static BigNumber operator %(BigNumber a, BigNumber rv)
            {
            return Kernel.MultiByteDivide(a, rv)[1];
        }

            /// <summary>
            /// Division truncates like integer division: 3233 / 60 is 53.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static BigNumber operator /(BigNumber a, int value)
            {
                return Kernel.DwordDiv(a, (uint)value);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static BigNumber operator /(BigNumber a, BigNumber rv)
            {
                return Kernel.MultiByteDivide(a, rv)[0];
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static BigNumber operator *(BigNumber a, BigNumber rv)
            {
                BigNumber r = new BigNumber(Sign.Positive, a.length + rv.length);
                Kernel.Multiply(a.data, 0, a.length, rv.data, 0, rv.length, r.data, 0);
                r.Normalize();
                return r;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static BigNumber operator *(BigNumber a, int value)
            {
                if (value < 0)
                    throw new System.ArgumentOutOfRangeException("value", "A BigNumber cannot be negative.");
                return Kernel.MultiplyByDword(a, (uint)value);
            }

            /// <summary>
            /// Shifting by 32 moves the value up one whole word, e.g. 5 &lt;&lt; 32 is 5 * 2^32;
            /// &gt;&gt; drops bits off the low end, so 3233 &gt;&gt; 4 is 202.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static BigNumber operator <<(BigNumber a, int shift)
            {
                return Kernel.LeftShift(a, shift);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static BigNumber operator >>(BigNumber a, int shift)
            {
                return Kernel.RightShift(a, shift);
            }

            /// <summary>
            /// BitCount is the number of significant bits: 3233 lies between 2048 (2^11) and 4096
            /// (2^12), so it has 12; TestBit(0) is true for any odd value.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public int BitCount()
            {
                Normalize();
                int bits = 32 * ((int)length - 1);
                for (uint w = data[length - 1]; w != 0; w >>= 1)
                    bits++;
                return bits;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool TestBit(int n)
            {
                return n >= 0 && (n >> 5) < length && ((data[n >> 5] >> (n & 31)) & 1) != 0;
            }

            /// <summary>
            /// GetBytes and ToByteArray both turn the value into bytes, the form RSAParameters and
            /// signature comparison work with.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public byte[] GetBytes()
            {
            int count = (BitCount() + 7) / 8;
            if (count == 0)
                return new byte[1];
            byte[] result = new byte[count];
            for (int i = 0; i < count; i++)
                result[count - 1 - i] = (byte)(data[i >> 2] >> (8 * (i & 3)));
            return result;
        }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public byte[] ToByteArray()
            {
            return GetBytes();
        }

            /// <summary>
            /// Compares against a single 32-bit value, so it is true only when the BigNumber fits
            /// in one word and that word equals value.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static bool operator ==(BigNumber a, uint value)
            {
                if ((object)a == null)
                    return false;
                a.Normalize();
                return a.length == 1 && a.data[0] == value;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static bool operator !=(BigNumber a, uint value)
            {
                return !(a == value);
            }

            /// <summary>
            /// Because == is overloaded, a null test on a BigNumber reference has to be written as
            /// (object)x == null to avoid calling this operator.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static bool operator ==(BigNumber a, BigNumber rv)
            {
                if ((object)a == null || (object)rv == null)
                    return (object)a == (object)rv;
                return !(a > rv) && !(rv > a);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static bool operator !=(BigNumber a, BigNumber rv)
            {
                return !(a == rv);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static bool operator >(BigNumber a, BigNumber op)
            {
                a.Normalize();
                op.Normalize();
                if (a.length != op.length)
                    return a.length > op.length;
                for (int i = (int)a.length - 1; i >= 0; i--)
                    if (a.data[i] != op.data[i])
                        return a.data[i] > op.data[i];
                return false;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static bool operator <(BigNumber a, BigNumber op)
            {
                return op > a;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static bool operator >=(BigNumber a, BigNumber rv)
            {
                return !(rv > a);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static bool operator <=(BigNumber a, BigNumber rv)
            {
                return !(a > rv);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private void Normalize()
            {
                while (length > 1 && data[length - 1] == 0)
                    length--;
            }

            /// <summary>
            /// Overridden together so that two BigNumbers with equal values also hash alike when
            /// used as keys in a Hashtable or Dictionary.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override int GetHashCode()
            {
                Normalize();
                uint hash = length;
                for (uint i = 0; i < length; i++)
                    hash = hash * 31 ^ data[i];
                return (int)hash;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override bool Equals(object o)
            {
                if (o is int i)
                    return i >= 0 && this == (uint)i;
                return o is BigNumber b && this == b;
            }

            /// <summary>
            /// ModInverse returns the x with (this * x) mod modulus = 1, e.g. 53 ModInverse 61 is
            /// 38 because 53 * 38 = 2014 = 33 * 61 + 1; ModPow returns this^exp mod modulus, e.g.
            /// 65 ModPow(17, 3233) is 2790.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public BigNumber ModInverse(BigNumber modulus)
            {
                return Kernel.ModInverse(this, modulus);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public BigNumber ModPow(BigNumber exp, BigNumber modulus)
            {
                return new Reducer(modulus).Pow(this, exp);
            }

            static BigNumber() => Protection.SharedHelpers.RunSharedSetup();

            /// <summary>
            /// Built once per modulus; the constant derived from it is kept so repeated
            /// multiplications and powers by the same modulus need not compute it again.
            /// </summary>
            private sealed class Reducer
            {
                private ActivationLicenseProvider.BigNumber modulus; 
                private ActivationLicenseProvider.BigNumber constant;

                [MethodImpl(MethodImplOptions.NoInlining)]
                public Reducer(BigNumber quo)
                {
                    // Barrett reduction: with k the modulus' word count and b = 2^32, constant = floor(b^(2k) / modulus).
                    modulus = quo;
                    constant = new BigNumber(1u) << (int)(64 * quo.length);
                    constant = constant / quo;
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public void Reduce(BigNumber rv)
                {
                    // Valid for rv < b^(2k); leaves rv mod modulus in rv itself.
                    uint k = modulus.length;
                    BigNumber q = Kernel.RightShift(Kernel.RightShift(rv, (int)(32 * (k - 1))) * constant, (int)(32 * (k + 1)));
                    for (uint i = k + 1; i < rv.length; i++)
                        rv.data[i] = 0;
                    rv.length = System.Math.Min(rv.length, k + 1);
                    rv.Normalize();
                    BigNumber qm = new BigNumber(Sign.Positive, k + 1);
                    Kernel.MultiplyMod2p32pmod(q.data, 0, (int)q.length, modulus.data, 0, (int)k, qm.data, 0, (int)(k + 1));
                    qm.Normalize();
                    if (rv < qm)
                        Kernel.PlusEq(rv, new BigNumber(1u) << (int)(32 * (k + 1)));
                    Kernel.MinusEq(rv, qm);
                    while (rv >= modulus)
                        Kernel.MinusEq(rv, modulus);
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public BigNumber Multiply(BigNumber phi, BigNumber plo)
                {
                    return phi * plo;
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public BigNumber Pow(BigNumber rv, BigNumber rm)
                {
                    BigNumber b = rv % modulus, result = new BigNumber(1u) % modulus;
                    for (int i = rm.BitCount() - 1; i >= 0; i--)
                    {
                        result = MultiplyMod(result, result);
                        if (rm.TestBit(i))
                            result = MultiplyMod(result, b);
                    }
                    return result;
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public BigNumber MultiplyMod(BigNumber phi, BigNumber plo)
                {
                    BigNumber r = Multiply(phi, plo);
                    Reduce(r);
                    return r;
                }

                /// <summary>
                /// Takes the base as a single uint, which is cheaper than Pow when the base fits in
                /// one word.
                /// </summary>
                [MethodImpl(MethodImplOptions.NoInlining)]
                public BigNumber PowSmall(uint tdh, BigNumber tdo)
                {
                    BigNumber result = new BigNumber(1u) % modulus;
                    for (int i = tdo.BitCount() - 1; i >= 0; i--)
                    {
                        result = MultiplyMod(result, result);
                        if (tdo.TestBit(i))
                        {
                            result = Kernel.MultiplyByDword(result, tdh);
                            Reduce(result);
                        }
                    }
                    return result;
                }

                static Reducer() => Protection.SharedHelpers.RunSharedSetup();
            }

            /// <summary>
            /// Word-level routines behind the BigNumber operators; results are in 32-bit words, and
            /// a product of an n-word and an m-word value needs at most n + m words.
            /// </summary>
            private sealed class Kernel
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                public static BigNumber AddSameSign(BigNumber bi1, BigNumber bi2) {
                    BigNumber r = new BigNumber(bi1, System.Math.Max(bi1.length, bi2.length) + 1);
                    PlusEq(r, bi2);
                    return r;
                }

                /// <summary>
                /// Subtract expects big to be at least small; MinusEq and PlusEq return nothing and
                /// change bi1 itself.
                /// </summary>
                [MethodImpl(MethodImplOptions.NoInlining)]
                public static BigNumber Subtract(BigNumber big, BigNumber small) {
                    BigNumber r = new BigNumber(big);
                    MinusEq(r, small);
                    return r;
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public static void MinusEq(BigNumber bi1, BigNumber bi2) {
                if (bi1 < bi2)
                    throw new System.ArithmeticException("A BigNumber cannot become negative.");
                long borrow = 0;
                for (uint i = 0; i < bi1.length; i++)
                {
                    long d = (long)bi1.data[i] - (i < bi2.length ? bi2.data[i] : 0) - borrow;
                    bi1.data[i] = (uint)d;
                    borrow = d < 0 ? 1 : 0;
                }
                bi1.Normalize();
            }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public static void PlusEq(BigNumber bi1, BigNumber bi2) {
                uint n = System.Math.Max(bi1.length, bi2.length) + 1;
                if (bi1.data.Length < n)
                {
                    uint[] grown = new uint[n];
                    System.Array.Copy(bi1.data, grown, bi1.length);
                    bi1.data = grown;
                }
                ulong carry = 0;
                for (uint i = 0; i < n; i++)
                {
                    carry += (ulong)(i < bi1.length ? bi1.data[i] : 0) + (i < bi2.length ? bi2.data[i] : 0);
                    bi1.data[i] = (uint)carry;
                    carry >>= 32;
                }
                bi1.length = n;
                bi1.Normalize();
            }

                /// <summary>
                /// Divides n in place and returns the remainder, so the caller's BigNumber is
                /// changed; DwordMod only returns the remainder and leaves n alone.
                /// </summary>
                [MethodImpl(MethodImplOptions.NoInlining)]
                public static uint SingleByteDivideInPlace(BigNumber n, uint d) {
                    if (d == 0)
                        throw new System.DivideByZeroException();
                    ulong r = 0;
                    for (int i = (int)n.length - 1; i >= 0; i--)
                    {
                        r = (r << 32) | n.data[i];
                        n.data[i] = (uint)(r / d);
                        r %= d;
                    }
                    n.Normalize();
                    return (uint)r;
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public static uint DwordMod(BigNumber n, uint d) {
                    return SingleByteDivideInPlace(new BigNumber(n), d);
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public static BigNumber DwordDiv(BigNumber n, uint d) {
                    return DwordDivMod(n, d)[0];
                }

                /// <summary>
                /// Returns quotient and remainder together: (2^32 + 5) by 7 gives 613566757 and 2,
                /// since 7 * 613566757 = 4294967299 and 4294967301 - 4294967299 = 2.
                /// </summary>
                [MethodImpl(MethodImplOptions.NoInlining)]
                public static BigNumber[] DwordDivMod(BigNumber n, uint d) {
                    BigNumber q = new BigNumber(n);
                    uint r = SingleByteDivideInPlace(q, d);
                    return new BigNumber[] { q, new BigNumber(r) };
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public static BigNumber[] MultiByteDivide(BigNumber bi1, BigNumber bi2) {
                    // Shift-and-subtract long division, one bit of the quotient at a time.
                    if (bi2 == 0)
                        throw new System.DivideByZeroException();
                    if (bi2.length == 1)
                        return DwordDivMod(bi1, bi2.data[0]);
                    BigNumber q = new BigNumber(Sign.Zero, bi1.length), r = new BigNumber(0u);
                    for (int i = bi1.BitCount() - 1; i >= 0; i--)
                    {
                        r = LeftShift(r, 1);
                        if (bi1.TestBit(i))
                            r.data[0] |= 1;
                        if (r >= bi2)
                        {
                            MinusEq(r, bi2);
                            q.data[i >> 5] |= 1u << (i & 31);
                        }
                    }
                    q.Normalize();
                    return new BigNumber[] { q, r };
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public static BigNumber LeftShift(BigNumber bi, int n) {
                    int words = n >> 5, bits = n & 31;
                    BigNumber r = new BigNumber(Sign.Positive, bi.length + (uint)words + 1);
                    for (int i = 0; i < bi.length; i++)
                    {
                        ulong v = (ulong)bi.data[i] << bits;
                        r.data[i + words] |= (uint)v;
                        r.data[i + words + 1] = (uint)(v >> 32);
                    }
                    r.Normalize();
                    return r;
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public static BigNumber RightShift(BigNumber bi, int n) {
                    int words = n >> 5, bits = n & 31;
                    if (words >= bi.length)
                        return new BigNumber(0u);
                    BigNumber r = new BigNumber(Sign.Positive, bi.length - (uint)words);
                    for (int i = 0; i < r.length; i++)
                    {
                        ulong v = bi.data[i + words] | (i + words + 1 < bi.length ? (ulong)bi.data[i + words + 1] << 32 : 0);
                        r.data[i] = (uint)(v >> bits);
                    }
                    r.Normalize();
                    return r;
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public static BigNumber MultiplyByDword(BigNumber n, uint f) {
                    BigNumber r = new BigNumber(Sign.Positive, n.length + 1);
                    Multiply(n.data, 0, n.length, new uint[] { f }, 0, 1, r.data, 0);
                    r.Normalize();
                    return r;
                }

                /// <summary>
                /// r must have room for xCount + yCount words from rOffset on, the most a product
                /// of those lengths can need.
                /// </summary>
                [MethodImpl(MethodImplOptions.NoInlining)]
                public static void Multiply(uint[] x, uint xOffset, uint xCount, uint[] y, uint yOffset, uint yCount, uint[] r, uint rOffset) {
                    MultiplyMod2p32pmod(x, (int)xOffset, (int)xCount, y, (int)yOffset, (int)yCount, r, (int)rOffset, (int)(xCount + yCount));
                }

                /// <summary>
                /// Differs from Multiply by the extra rCount, which limits how many result words it
                /// writes into r.
                /// </summary>
                [MethodImpl(MethodImplOptions.NoInlining)]
                public static void MultiplyMod2p32pmod(uint[] x, int xOffset, int xCount, uint[] y, int yOffset, int yCount, uint[] r, int rOffset, int rCount) {
                    // Schoolbook product keeping only the low rCount words; r must start zeroed there.
                    for (int i = 0; i < xCount && i < rCount; i++)
                    {
                        ulong carry = 0;
                        for (int j = 0; j < yCount && i + j < rCount; j++)
                        {
                            carry += (ulong)x[xOffset + i] * y[yOffset + j] + r[rOffset + i + j];
                            r[rOffset + i + j] = (uint)carry;
                            carry >>= 32;
                        }
                        if (i + yCount < rCount)
                            r[rOffset + i + yCount] = (uint)carry;
                    }
                }

                /// <summary>
                /// Gcd(3120, 17) is 1, which is why 17 has an inverse mod 3120 (2753, since 17 *
                /// 2753 = 46801 = 15 * 3120 + 1).
                /// </summary>
                [MethodImpl(MethodImplOptions.NoInlining)]
                public static BigNumber Gcd(BigNumber a, BigNumber b) {
                    while (b != 0)
                    {
                        BigNumber t = a % b;
                        a = b;
                        b = t;
                    }
                    return a;
                }

                /// <summary>
                /// The uint overload returns the inverse of bi modulo a one-word modulus; the
                /// BigNumber overload handles moduli of any length.
                /// </summary>
                [MethodImpl(MethodImplOptions.NoInlining)]
                public static uint ModInverse(BigNumber bi, uint modulus) {
                    return ModInverse(bi, new BigNumber(modulus)).data[0];
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public static BigNumber ModInverse(BigNumber bi, BigNumber modulus) {
                    // Extended Euclid with the coefficient kept mod modulus, so no negative values arise.
                    BigNumber r0 = modulus, r1 = bi % modulus, t0 = new BigNumber(0u), t1 = new BigNumber(1u);
                    while (r1 != 0)
                    {
                        BigNumber[] qr = MultiByteDivide(r0, r1);
                        BigNumber t2 = (t0 + modulus - qr[0] * t1 % modulus) % modulus;
                        t0 = t1;
                        t1 = t2;
                        r0 = r1;
                        r1 = qr[1];
                    }
                    if (r0 != 1)
                        throw new System.ArithmeticException("No inverse exists for this modulus.");
                    return t0;
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public Kernel()
                {
                }

                static Kernel() => Protection.SharedHelpers.RunSharedSetup();
            }
        }
    }
}
