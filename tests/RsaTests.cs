/*
 * Tests the provider's own BigNumber and RsaKey against System.Numerics.BigInteger and
 * RSACryptoServiceProvider. The small key n = 3233 = 61 × 53, e = 17, d = 2753 gives results that
 * can be checked by hand. Seeded random multi-word values compare each operator with BigInteger. A
 * 1024-bit framework key checks that signing is the private operation on a PKCS#1 v1.5 block
 * holding an MD5 DigestInfo, and that verification accepts only the matching data and signature.
 */
using System;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using Licensing;
using Xunit;
using Big = Licensing.ActivationLicenseProvider.BigNumber;
using Key = Licensing.ActivationLicenseProvider.RsaKey;

public class RsaTests
{
    /// <summary>
    /// BigNumber bytes are big-endian, while BigInteger takes little-endian two's complement, so
    /// the bytes are reversed and a zero byte is appended to keep the value positive.
    /// </summary>
    static BigInteger ToBig(byte[] bigEndian) => new BigInteger(bigEndian.Reverse().Concat(new byte[] { 0 }).ToArray());
    static BigInteger ToBig(Big b) => ToBig(b.GetBytes());
    static Big FromBig(BigInteger v) => new Big(v.ToByteArray().Reverse().ToArray());

    [Fact]
    public void BigNumberOperatorsGiveTheCommentsResults()
    {
        // 3233 / 60 = 53; 2^32 mod 7 = 4, so (2^32 + 5) mod 7 = 2; 3233 >> 4 = 202; 3233 needs 12
        // bits and is odd with bit 1 clear.
        Big n = 3233, wide = (1UL << 32) + 5;
        Assert.True(n / 60 == 53u);
        Assert.Equal(2, wide % 7);
        Assert.True(n >> 4 == 202u);
        Assert.Equal(new Big(5UL << 32), new Big(5u) << 32);
        Assert.Equal(12, n.BitCount());
        Assert.True(n.TestBit(0) && !n.TestBit(1));
        // 53 × 38 = 2014 = 33 × 61 + 1, and 65^17 mod 3233 = 2790.
        Assert.True(new Big(53u).ModInverse(61) == 38u);
        Assert.True(new Big(65u).ModPow(17, n) == 2790u);
        Assert.Equal(new byte[] { 0x0C, 0xA1 }, n.GetBytes());
        // Leading zero bytes change neither the value nor its hash.
        Assert.Equal(new Big(new byte[] { 0, 0, 0x0C, 0xA1 }).GetHashCode(), n.GetHashCode());
        // Going below zero throws, since BigNumber has no negative values.
        Assert.Throws<ArithmeticException>(() => new Big(5u) - n);
        Assert.Throws<DivideByZeroException>(() => n / new Big(0u));
        Assert.Throws<DivideByZeroException>(() => n % 0);
    }

    [Fact]
    public void BigNumberAgreesWithBigIntegerOnMultiWordValues()
    {
        var rnd = new Random(7);
        for (int round = 0; round < 20; round++)
        {
            // The operands grow every round so that they span several words, and a is always much
            // longer than b, so x > y in the comparisons at the end.
            byte[] ab = new byte[40 + round * 3], bb = new byte[9 + round * 2], mb = new byte[32];
            rnd.NextBytes(ab); rnd.NextBytes(bb); rnd.NextBytes(mb);
            // The 256-bit modulus is made odd and given its top bit.
            mb[31] |= 1; mb[0] |= 0x80;
            BigInteger a = ToBig(ab), b = ToBig(bb), m = ToBig(mb);
            Big x = new Big(ab), y = new Big(bb), mod = new Big(mb);
            Assert.Equal(a * b, ToBig(x * y));
            Assert.Equal(a / b, ToBig(x / y));
            Assert.Equal(a % b, ToBig(x % y));
            Assert.Equal(a + b, ToBig(x + y));
            Assert.Equal(a - b, ToBig(x - y));
            Assert.Equal(a << (round * 7), ToBig(x << (round * 7)));
            Assert.Equal(a >> (round * 9), ToBig(x >> (round * 9)));
            Assert.Equal(BigInteger.ModPow(a, b, m), ToBig(x.ModPow(y, mod)));
            // An inverse exists only when b and m share no factor.
            if (BigInteger.GreatestCommonDivisor(b, m).IsOne)
                Assert.Equal(BigInteger.One, ToBig(y.ModInverse(mod)) * b % m);
            Assert.True(x > y && y < x && x >= x && x == new Big(ab) && x != y);
        }
    }

    [Fact]
    public void EncryptAndDecryptValueFollowTheSmallKey()
    {
        var key = new Key();
        // Modulus 0x0CA1 = 3233 and D 0x0AC1 = 2753; DP = 2753 mod 60 = 53, DQ = 2753 mod 52 = 49,
        // and InverseQ 38 is 53⁻¹ mod 61.
        key.ImportParameters(new RSAParameters
        {
            Modulus = new byte[] { 0x0C, 0xA1 }, Exponent = new byte[] { 17 }, D = new byte[] { 0x0A, 0xC1 },
            P = new byte[] { 61 }, Q = new byte[] { 53 }, DP = new byte[] { 53 }, DQ = new byte[] { 49 }, InverseQ = new byte[] { 38 },
        });
        // 65 encrypts to 65^17 mod 3233 = 2790 = 0x0AE6 and decrypts back to 65; KeySize is the
        // modulus's 12 bits.
        Assert.Equal(new byte[] { 0x0A, 0xE6 }, key.EncryptValue(new byte[] { 65 }));
        Assert.Equal(new byte[] { 65 }, key.DecryptValue(new byte[] { 0x0A, 0xE6 }));
        Assert.Equal(12, key.KeySize);
    }

    [Fact]
    public void SignsAndVerifiesWithAFrameworkKey()
    {
        using (var csp = new RSACryptoServiceProvider(1024))
        {
            byte[] data = Encoding.UTF8.GetBytes("licence body"), other = Encoding.UTF8.GetBytes("licence bodY");
            Key key = ActivationLicenseProvider.CreateRsa(csp.ToXmlString(true), 1024);
            Assert.Equal(1024, key.KeySize);
            byte[] signature = key.SignData(data);

            // Expected: the private operation on 00 01 FF.. 00 DigestInfoPrefix MD5(data).
            RSAParameters p = csp.ExportParameters(true);
            // PadData fills the block out to 128 bytes, the modulus length.
            byte[] block = key.PadData(Key.DigestInfoPrefix.Concat(MD5.Create().ComputeHash(data)).ToArray(), 128);
            // BigInteger drops leading zeros, so both sides are compared with them stripped, while
            // the signature itself is always a full 128 bytes.
            byte[] expected = BigInteger.ModPow(ToBig(block), ToBig(p.D), ToBig(p.Modulus)).ToByteArray().Reverse().SkipWhile(b => b == 0).ToArray();
            Assert.Equal(128, signature.Length);
            Assert.Equal(expected, signature.SkipWhile(b => b == 0).ToArray());

            Key pub = ActivationLicenseProvider.CreateRsa(csp.ToXmlString(false), 1024);
            Assert.True(ActivationLicenseProvider.VerifySignature(key, data, signature));
            Assert.True(ActivationLicenseProvider.VerifySignature(pub, data, signature));
            Assert.False(ActivationLicenseProvider.VerifySignature(pub, other, signature));
            // Flipping a single bit of the signature is enough to make verification fail.
            signature[77] ^= 1;
            Assert.False(ActivationLicenseProvider.VerifySignature(pub, data, signature));
            // A null key gives false rather than an exception.
            Assert.False(ActivationLicenseProvider.VerifySignature(null, data, signature));
            Assert.Null(pub.ExportParameters(true).D);
            Assert.Equal(p.Modulus, pub.ExportParameters(false).Modulus);
            // A key made from the public XML has no D, so SignData throws.
            Assert.Throws<CryptographicException>(() => pub.SignData(data));
        }
    }
}
