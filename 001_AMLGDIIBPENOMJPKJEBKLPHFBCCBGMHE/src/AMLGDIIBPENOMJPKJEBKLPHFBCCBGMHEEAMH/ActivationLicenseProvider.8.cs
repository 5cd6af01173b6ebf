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

namespace AMLGDIIBPENOMJPKJEBKLPHFBCCBGMHEEAMH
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
            public RsaKey()
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public RsaKey(int size)
            {
            }

            /// <summary>
            /// The RSA XML format carries Modulus, Exponent, P, Q, DP, DQ, InverseQ and D as base64
            /// elements; a public-only key has just the first two.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void FromXmlString(string xmlString)
            {
            }

            /// <summary>
            /// RSAParameters holds each value as a big-endian byte array, most significant byte
            /// first, which must be kept in mind when converting to and from BigNumber.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void ImportParameters(System.Security.Cryptography.RSAParameters par)
            {
            }

            /// <summary>
            /// With includePrivateParameters false only Modulus and Exponent belong in the result.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override System.Security.Cryptography.RSAParameters ExportParameters(bool includePrivateParameters)
            {
                return new System.Security.Cryptography.RSAParameters();
            }

            /// <summary>
            /// SignData starts from the raw data and SignHash from an already computed hash, so
            /// passing data to SignHash or a hash to SignData produces a signature that will not
            /// verify.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public byte[] SignData(byte[] rgbData)
            {
                return null;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public byte[] SignHash(byte[] rgbHash)
            {
                return null;
            }

            /// <summary>
            /// The verify pair mirrors the sign pair: VerifyData takes the original data,
            /// VerifyHash the hash of it, each with the signature bytes.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool VerifyData(byte[] rgbData, byte[] rgbSignature)
            {
                return true;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool VerifyHash(byte[] rgbHash, byte[] rgbSignature)
            {
                return true;
            }

            /// <summary>
            /// Raw RSA operations of the base class: EncryptValue uses the public exponent and
            /// DecryptValue the private parts, e.g. with the key above 65 becomes 65^17 mod 3233 =
            /// 2790, and 2790^2753 mod 3233 gives 65 back.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override byte[] EncryptValue(byte[] rgbValue)
            {
                return null;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override byte[] DecryptValue(byte[] rgbValue)
            {
                return null;
            }

            public override string KeyExchangeAlgorithm
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get {
                    return null;
                }
            }

            public override string SignatureAlgorithm
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get {
                    return null;
                }
            }

            /// <summary>Gets or sets key size.</summary>
            public override int KeySize
            {
                // Key size is in bits and follows the modulus: a 3233 modulus is 12 bits, a
                // 128-byte modulus is 1024 bits.
                [MethodImpl(MethodImplOptions.NoInlining)]
                get {
                    return 0;
                }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set {
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            protected override void Dispose(bool disposing)
            {
            }

            /// <summary>
            /// Same job as the provider's static CompareBytes but with the arguments in array,
            /// offset, array, offset, count order.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private bool CompareBytes(byte[] toCompare, int toComparePosition, byte[] compare, int comparePosition, int count)
            {
                return true;
            }

            /// <summary>
            /// length is a byte count, and a block for the RSA operations must not be longer than
            /// the modulus in bytes.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal byte[] PadData(byte[] data, int length)
            {
                return null;
            }

            /// <summary>
            /// data is passed by ref so the method can put a new BigNumber in the caller's field;
            /// the bool reports whether the element was found and read.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private bool ReadXmlValue(System.Xml.XmlReader reader, string name, string dataName, ref ActivationLicenseProvider.BigNumber data)
            {
                return true;
            }

            static RsaKey()
            {
                DGPJDAAPOCINPLCKLEEOMHKMDMBIMAGLFJHC.FONOCBAIJNEJOEMDPJAOMFLCBDIKGEOJEGNF.JGPEGLBOMCPHMHHEGANHDFOMOHFPHPEGAOHI();
                NKLMMHCPDHCKEFAJOAODDGBDFNAMBJHEDMDB.MJKFDPDKEOHLDIGNFLMIMGMFJMCIFJLPCHNK.SLV0fFIsptsZtjvFft17();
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
            public BigNumber(BigNumber.IBJOADBDEJPPGNFECEBJKGNAHHHCFEKNOMCG sign, uint len)
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public BigNumber(BigNumber ba)
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public BigNumber(BigNumber ba, uint len)
            {
            }

            /// <summary>
            /// Builds a value from bytes; with the big-endian convention used by RSAParameters, the
            /// first byte is the most significant.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public BigNumber(byte[] vals)
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public BigNumber(uint value)
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public BigNumber(ulong value)
            {
            }

            /// <summary>
            /// The implicit conversions let int, uint and ulong literals stand wherever a BigNumber
            /// is expected, as in x % 7 or x == 0.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static implicit operator BigNumber(uint value)
            {
            return null;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static implicit operator BigNumber(int value)
            {
            return null;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static implicit operator BigNumber(ulong value)
            {
            return null;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static BigNumber operator +(BigNumber a, BigNumber rv)
            {
                return null;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static BigNumber operator -(BigNumber a, BigNumber rv)
            {
                return null;
            }

            /// <summary>
            /// A remainder is always smaller than its divisor, so the int and uint overloads return
            /// a plain number: (2^32 + 5) % 7 is 2, since 2^32 leaves 4 and 4 + 5 = 9 leaves 2.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static int operator %(BigNumber a, int value)
            {
                return 0;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static uint operator %(BigNumber a, uint value)
            {
            return 0;
        }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static BigNumber operator %(BigNumber a, BigNumber rv)
            {
            return null;
        }

            /// <summary>
            /// Division truncates like integer division: 3233 / 60 is 53.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static BigNumber operator /(BigNumber a, int value)
            {
                return null;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static BigNumber operator /(BigNumber a, BigNumber rv)
            {
                return null;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static BigNumber operator *(BigNumber a, BigNumber rv)
            {
                return null;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static BigNumber operator *(BigNumber a, int value)
            {
                return null;
            }

            /// <summary>
            /// Shifting by 32 moves the value up one whole word, e.g. 5 &lt;&lt; 32 is 5 * 2^32;
            /// &gt;&gt; drops bits off the low end, so 3233 &gt;&gt; 4 is 202.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static BigNumber operator <<(BigNumber a, int shift)
            {
                return null;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static BigNumber operator >>(BigNumber a, int shift)
            {
                return null;
            }

            /// <summary>
            /// BitCount is the number of significant bits: 3233 lies between 2048 (2^11) and 4096
            /// (2^12), so it has 12; TestBit(0) is true for any odd value.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public int BitCount()
            {
                return 0;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool TestBit(int n)
            {
                return true;
            }

            /// <summary>
            /// GetBytes and ToByteArray both turn the value into bytes, the form RSAParameters and
            /// signature comparison work with.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public byte[] GetBytes()
            {
            return null;
        }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public byte[] ToByteArray()
            {
            return null;
        }

            /// <summary>
            /// Compares against a single 32-bit value, so it is true only when the BigNumber fits
            /// in one word and that word equals value.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static bool operator ==(BigNumber a, uint value)
            {
                return true;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static bool operator !=(BigNumber a, uint value)
            {
                return true;
            }

            /// <summary>
            /// Because == is overloaded, a null test on a BigNumber reference has to be written as
            /// (object)x == null to avoid calling this operator.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static bool operator ==(BigNumber a, BigNumber rv)
            {
                return true;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static bool operator !=(BigNumber a, BigNumber rv)
            {
                return true;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static bool operator >(BigNumber a, BigNumber op)
            {
                return true;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static bool operator <(BigNumber a, BigNumber op)
            {
                return true;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static bool operator >=(BigNumber a, BigNumber rv)
            {
                return true;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static bool operator <=(BigNumber a, BigNumber rv)
            {
                return true;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private void Normalize()
            {
            }

            /// <summary>
            /// Overridden together so that two BigNumbers with equal values also hash alike when
            /// used as keys in a Hashtable or Dictionary.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override int GetHashCode()
            {
                return 0;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override bool Equals(object o)
            {
                return true;
            }

            /// <summary>
            /// ModInverse returns the x with (this * x) mod modulus = 1, e.g. 53 ModInverse 61 is
            /// 38 because 53 * 38 = 2014 = 33 * 61 + 1; ModPow returns this^exp mod modulus, e.g.
            /// 65 ModPow(17, 3233) is 2790.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public BigNumber ModInverse(BigNumber modulus)
            {
                return null;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public BigNumber ModPow(BigNumber exp, BigNumber modulus)
            {
                return null;
            }

            static BigNumber() => DGPJDAAPOCINPLCKLEEOMHKMDMBIMAGLFJHC.FONOCBAIJNEJOEMDPJAOMFLCBDIKGEOJEGNF.JGPEGLBOMCPHMHHEGANHDFOMOHFPHPEGAOHI();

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
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public void Reduce(BigNumber rv)
                {
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public BigNumber Multiply(BigNumber phi, BigNumber plo)
                {
                    return null;
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public BigNumber Pow(BigNumber rv, BigNumber rm)
                {
                    return null;
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public BigNumber MultiplyMod(BigNumber phi, BigNumber plo)
                {
                    return null;
                }

                /// <summary>
                /// Takes the base as a single uint, which is cheaper than Pow when the base fits in
                /// one word.
                /// </summary>
                [MethodImpl(MethodImplOptions.NoInlining)]
                public BigNumber PowSmall(uint tdh, BigNumber tdo)
                {
                    return null;
                }

                static Reducer() => DGPJDAAPOCINPLCKLEEOMHKMDMBIMAGLFJHC.FONOCBAIJNEJOEMDPJAOMFLCBDIKGEOJEGNF.JGPEGLBOMCPHMHHEGANHDFOMOHFPHPEGAOHI();
            }

            /// <summary>
            /// Word-level routines behind the BigNumber operators; results are in 32-bit words, and
            /// a product of an n-word and an m-word value needs at most n + m words.
            /// </summary>
            private sealed class Kernel
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                public static BigNumber AddSameSign(BigNumber bi1, BigNumber bi2) {
                    return null;
                }

                /// <summary>
                /// Subtract expects big to be at least small; MinusEq and PlusEq return nothing and
                /// change bi1 itself.
                /// </summary>
                [MethodImpl(MethodImplOptions.NoInlining)]
                public static BigNumber Subtract(BigNumber big, BigNumber small) {
                    return null; 
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public static void MinusEq(BigNumber bi1, BigNumber bi2) {
            }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public static void PlusEq(BigNumber bi1, BigNumber bi2) {
            }

                /// <summary>
                /// Divides n in place and returns the remainder, so the caller's BigNumber is
                /// changed; DwordMod only returns the remainder and leaves n alone.
                /// </summary>
                [MethodImpl(MethodImplOptions.NoInlining)]
                public static uint SingleByteDivideInPlace(BigNumber n, uint d) {
                    return 0;
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public static uint DwordMod(BigNumber n, uint d) {
                    return 0;
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public static BigNumber DwordDiv(BigNumber n, uint d) {
                    return null;
                }

                /// <summary>
                /// Returns quotient and remainder together: (2^32 + 5) by 7 gives 613566757 and 2,
                /// since 7 * 613566757 = 4294967299 and 4294967301 - 4294967299 = 2.
                /// </summary>
                [MethodImpl(MethodImplOptions.NoInlining)]
                public static BigNumber[] DwordDivMod(BigNumber n, uint d) {
                    return null;
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public static BigNumber[] MultiByteDivide(BigNumber bi1, BigNumber bi2) {
                    return null;
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public static BigNumber LeftShift(BigNumber bi, int n) {
                    return null;
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public static BigNumber RightShift(BigNumber bi, int n) {
                    return null;
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public static BigNumber MultiplyByDword(BigNumber n, uint f) {
                    return null;
                }

                /// <summary>
                /// r must have room for xCount + yCount words from rOffset on, the most a product
                /// of those lengths can need.
                /// </summary>
                [MethodImpl(MethodImplOptions.NoInlining)]
                public static void Multiply(uint[] x, uint xOffset, uint xCount, uint[] y, uint yOffset, uint yCount, uint[] r, uint rOffset) {
                }

                /// <summary>
                /// Differs from Multiply by the extra rCount, which limits how many result words it
                /// writes into r.
                /// </summary>
                [MethodImpl(MethodImplOptions.NoInlining)]
                public static void MultiplyMod2p32pmod(uint[] x, int xOffset, int xCount, uint[] y, int yOffset, int yCount, uint[] r, int rOffset, int rCount) {
                }

                /// <summary>
                /// Gcd(3120, 17) is 1, which is why 17 has an inverse mod 3120 (2753, since 17 *
                /// 2753 = 46801 = 15 * 3120 + 1).
                /// </summary>
                [MethodImpl(MethodImplOptions.NoInlining)]
                public static BigNumber Gcd(BigNumber a, BigNumber b) {
                    return null;
                }

                /// <summary>
                /// The uint overload returns the inverse of bi modulo a one-word modulus; the
                /// BigNumber overload handles moduli of any length.
                /// </summary>
                [MethodImpl(MethodImplOptions.NoInlining)]
                public static uint ModInverse(BigNumber bi, uint modulus) {
                    return 0;
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public static BigNumber ModInverse(BigNumber bi, BigNumber modulus) {
                    return null;
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public Kernel()
                {
                }

                static Kernel() => DGPJDAAPOCINPLCKLEEOMHKMDMBIMAGLFJHC.FONOCBAIJNEJOEMDPJAOMFLCBDIKGEOJEGNF.JGPEGLBOMCPHMHHEGANHDFOMOHFPHPEGAOHI();
            }
        }
    }
}
