/*
 * Checks the licensing as a caller sees it. LicenseManager must refuse and name the machine id,
 * and license bytes must be exactly two length-prefixed blocks. CreateLicense refuses data that
 * does not verify, EvaluateState maps a state and license to six flags, LicenseInfo survives an
 * encrypted round trip, and the license file keeps entries by index. The built Example program is
 * run under mono and must exit with code 1 and its refusal text. LicensedComponent is a private
 * nested type found by reflection and used as the licensed type throughout.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Licensing;
using Xunit;

public class LicenseCheckTests
{
    /// <summary>
    /// The nested type is private, so the tests look it up by name and hand the Type to
    /// LicenseManager and CreateLicense.
    /// </summary>
    private static readonly Type Component = typeof(ActivationLicenseProvider).GetNestedType("LicensedComponent", BindingFlags.NonPublic);

    /// <summary>
    /// Block writes length as 4 BitConverter bytes and then the payload; on a little-endian machine
    /// Block(1, 9) gives 01 00 00 00 09.
    /// </summary>
    private static byte[] Block(int length, params byte[] bytes) => BitConverter.GetBytes(length).Concat(bytes).ToArray();

    [Fact]
    public void WithoutALicenceTheCheckRefusesAndNamesTheMachineId()
    {
        // With no license installed, IsValid answers false and Validate throws instead.
        Assert.False(LicenseManager.IsValid(Component));
        LicenseException refusal = Assert.Throws<LicenseException>(() => LicenseManager.Validate(Component, null));
        Assert.Contains("machine's id is " + ActivationLicenseProvider.GetMachineId() + ".", refusal.Message);
    }

    /// <summary>
    /// Well-formed data is exactly two blocks whose lengths match their bytes; for example 01 00 00
    /// 00 09 02 00 00 00 01 02 is a 1-byte body (9), then a 2-byte signature (1 2), ending exactly.
    /// </summary>
    [Theory]
    [InlineData(false, new byte[] { 3, 0, 0, 0, 1, 2 })]                      // first block cut short
    [InlineData(false, new byte[] { 1, 0, 0, 0, 9 })]                         // second block missing
    [InlineData(false, new byte[] { 1, 0, 0, 0, 9, 2, 0, 0, 0, 1 })]          // second block cut short
    [InlineData(false, new byte[] { 1, 0, 0, 0, 9, 1, 0, 0, 0, 1, 7 })]       // a byte past the two blocks
    [InlineData(false, new byte[] { 255, 255, 255, 255, 1, 0, 0, 0, 1 })]    // negative length
    [InlineData(false, new byte[] { 1, 0, 0, 0 })]                           // shorter than its length
    [InlineData(true, new byte[] { 1, 0, 0, 0, 9, 2, 0, 0, 0, 1, 2 })]        // body and signature
    [InlineData(true, new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 })]                 // two empty blocks
    public void LicenceBytesMustBeExactlyTwoBlocksAndAreRefusedWithoutAValidSignature(bool wellFormed, byte[] data)
    {
        Assert.Equal(wellFormed, ActivationLicenseProvider.LicenseData.IsValidData(data));
        // Even well-formed data fails Load and Verify, because none of these signatures checks
        // out.
        Assert.False(new ActivationLicenseProvider.LicenseData().Load(data));
        Assert.False(new ActivationLicenseProvider.LicenseData().Verify(data));
    }

    [Fact]
    public void GivenLicenceBytesThatDoNotVerifyCreateLicenseRefusesThemAsNotValid()
    {
        // A 200-byte body and a 128-byte all-zero signature make data that is well formed but
        // cannot verify.
        byte[] body = Enumerable.Repeat((byte)1, 200).ToArray();
        byte[] data = Block(body.Length, body).Concat(Block(128, new byte[128])).ToArray();
        var provider = new ActivationLicenseProvider();
        // With the fourth argument false the refusal is a null result; with it true the same data
        // raises LicenseException saying the license is not valid.
        Assert.Null(provider.CreateLicense(null, Component, null, false, true, true, true, null, null, data, false, false, true));
        LicenseException refusal = Assert.Throws<LicenseException>(() => provider.CreateLicense(null, Component, null, true, true, true, true, "", "", data, false, false, true));
        Assert.Contains("not valid", refusal.Message);
    }

    /// <summary>
    /// States 0 and 1 give activated and valid, 2 valid trial, 3 demo valid, 4 expired and 5
    /// blocked; 6 and -1 clear every flag. License flags take over: a past end date turns state 0
    /// into expired, and Flag11 turns state 1 into blocked.
    /// </summary>
    [Theory]
    [InlineData(0, "", "activated valid")]
    [InlineData(1, "", "activated valid")]
    [InlineData(2, "", "valid trial")]
    [InlineData(3, "", "demo valid")]
    [InlineData(4, "", "expired")]
    [InlineData(5, "", "blocked")]
    [InlineData(6, "", "")]
    [InlineData(-1, "", "")]
    [InlineData(0, "past", "expired")]
    [InlineData(0, "future", "activated valid")]
    [InlineData(1, "blocked", "blocked")]
    [InlineData(0, "trial", "valid trial")]
    [InlineData(0, "demo", "demo valid")]
    public void EvaluateStateGivesTheSixFlags(int state, string licence, string expected)
    {
        var data = new ActivationLicenseProvider.LicenseData
        {
            Flag03 = licence == "past" || licence == "future",
            Date01 = DateTime.Now.AddDays(licence == "past" ? -1 : 1),
            Flag11 = licence == "blocked",
            Flag02 = licence == "trial",
            Flag10 = licence == "demo",
        };
        // Every flag starts true, so the empty expectation for states 6 and -1 shows that
        // EvaluateState resets all six rather than setting only some.
        bool activated = true, demo = true, blocked = true, expired = true, valid = true, trial = true;
        bool result = ActivationLicenseProvider.EvaluateState(state, data, ref activated, ref demo, ref blocked, ref expired, ref valid, ref trial);
        string flags = string.Join(" ", new[] { activated ? "activated" : null, blocked ? "blocked" : null, demo ? "demo" : null,
            expired ? "expired" : null, valid ? "valid" : null, trial ? "trial" : null }.Where(f => f != null));
        Assert.Equal(expected, flags);
        // The return value always equals the valid flag.
        Assert.Equal(valid, result);
    }

    [Fact]
    public void LicenseInfoLoadsBackWhatItsKeyWroteAndNothingWithAnotherKey()
    {
        byte[] key = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray(), iv = new byte[16];
        var info = new ActivationLicenseProvider.LicenseInfo
        {
            StartDate = new DateTime(2024, 2, 29, 13, 0, 0), TrialDays = 30, Ticks = 638000000000000000ul,
            LicenseHash = "h=1", IsLocal = true,
        };
        // SetTypeValue stores "7" under the type's full name, which is read back as an int with
        // GetInt("System.String") below.
        ActivationLicenseProvider.SetTypeValue(ref info, typeof(string), "7");
        string path = Path.GetTempFileName();
        try
        {
            // Serialize produces text that Load reads back from the file with the same key and IV;
            // comparing the two serialized strings checks every field at once.
            File.WriteAllText(path, info.Serialize(key, iv));
            var loaded = new ActivationLicenseProvider.LicenseInfo();
            Assert.True(loaded.Load(path, key, iv));
            Assert.Equal(info.Serialize(key, iv), loaded.Serialize(key, iv));
            Assert.Equal(new DateTime(2024, 2, 29, 13, 0, 0), loaded.StartDate);
            Assert.Equal("h=1", loaded.LicenseHash);
            // NetworkId was never set, so it loads back as null.
            Assert.Null(loaded.NetworkId);
            Assert.Equal(638000000000000000ul, loaded.GetULong("Ticks"));
            Assert.Equal(7, loaded.GetInt("System.String"));
            Assert.True(loaded.GetBool("IsLocal"));
            // An entry that was never written reads as false rather than throwing.
            Assert.False(loaded.GetBool("Missing"));

            var copy = new ActivationLicenseProvider.LicenseInfo();
            copy.Assign(loaded);
            Assert.Equal(info.Serialize(key, iv), copy.Serialize(key, iv));

            // Flipping one bit of the key makes Load fail, as does text that is not base64.
            key[0] ^= 1;
            Assert.False(new ActivationLicenseProvider.LicenseInfo().Load(path, key, iv));
            File.WriteAllText(path, "not base64!");
            Assert.False(new ActivationLicenseProvider.LicenseInfo().Load(path, key, iv));
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void TheLicenceFileKeepsEachEntryAtItsIndex()
    {
        // Both file methods are private statics, reached by reflection.
        MethodInfo read = typeof(ActivationLicenseProvider).GetMethod("ReadLicenseFile", BindingFlags.NonPublic | BindingFlags.Static);
        MethodInfo write = typeof(ActivationLicenseProvider).GetMethod("WriteLicenseFile", BindingFlags.NonPublic | BindingFlags.Static);
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        try
        {
            foreach (int days in new[] { 5, 9 })
            {
                var entry = new ActivationLicenseProvider.LicenseInfo { TrialDays = days };
                // The index is days / 4, so the entry with 5 days goes to index 1 and the one with
                // 9 days to index 2.
                write.Invoke(null, new object[] { folder, "Product", entry.Serialize(ActivationLicenseProvider.EncryptionKey, ActivationLicenseProvider.EncryptionVector), days / 4 });
            }
            // args[3] is the out LicenseInfo, which Invoke fills in. Index 2 gives 9 days and
            // index 1 gives 5; index 0 was never written and yields an entry with 0 days.
            object[] args = { folder, "Product", 2, null };
            read.Invoke(null, args);
            Assert.Equal(9, ((ActivationLicenseProvider.LicenseInfo)args[3]).TrialDays);
            args = new object[] { folder, "Product", 1, null };
            read.Invoke(null, args);
            Assert.Equal(5, ((ActivationLicenseProvider.LicenseInfo)args[3]).TrialDays);
            args = new object[] { folder, "Product", 0, null };
            read.Invoke(null, args);
            Assert.Equal(0, ((ActivationLicenseProvider.LicenseInfo)args[3]).TrialDays);
        }
        finally { if (Directory.Exists(folder)) Directory.Delete(folder, true); }
    }

    [Theory]
    [InlineData(null, "machine's id is")]
    [InlineData("garbage", "not valid")]
    public void TheExampleRefusesOnStderrAndEndsWithExitCodeOne(string licence, string refusal)
    {
        // Example.exe sits beside the library, and its license file is the same path with a
        // .license extension.
        string exe = Path.Combine(Path.GetDirectoryName(new Uri(typeof(ActivationLicenseProvider).Assembly.CodeBase).LocalPath), "Example.exe");
        string file = Path.ChangeExtension(exe, ".license");
        if (licence != null)
            File.WriteAllText(file, licence);
        try
        {
            var start = new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
            // Removing DISPLAY runs the example without a graphical display.
            start.EnvironmentVariables.Remove("DISPLAY");
            using (Process process = Process.Start(start))
            {
                // Standard error is read to its end before waiting, and the asserts below need its
                // full text.
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(1, process.ExitCode);
                Assert.Contains(refusal, error);
                Assert.DoesNotContain("runs licensed", process.StandardOutput.ReadToEnd());
            }
        }
        finally { File.Delete(file); }
    }
}
