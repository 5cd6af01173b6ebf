/*
 * Checks small helpers used around licensing. The embedded-license check must refuse when its
 * resource is absent. Metadata tokens must resolve back to this assembly's handles, and the path
 * and byte helpers must agree with the framework. ReadFileBytes must give up on a file that holds
 * less than its reported size.
 */
using System;
using System.IO;
using System.Reflection;
using Licensing;
using Protection;
using LicenseChecks;
using Xunit;

public class HelperTests
{
    [Fact]
    public void EmbeddedLicenseFlagIsRefusedWithoutItsResource()
    {
        bool accepted;
        // An ArgumentNullException raised because the resource is absent counts as a refusal too.
        try { accepted = LicenseVerifier.VerifyEmbeddedLicense(0); }
        catch (ArgumentNullException) { accepted = false; }
        Assert.False(accepted);
    }

    [Fact]
    public void TokenResolversGiveBackTheHandlesOfThisAssembly()
    {
        Type type = typeof(ActivationLicenseProvider);
        FieldInfo field = type.GetField("SyncRoot", BindingFlags.NonPublic | BindingFlags.Static);
        Assert.Equal(type.TypeHandle, TokenResolver.ResolveTypeHandle(type.MetadataToken));
        Assert.Equal(field.FieldHandle, TokenResolver.ResolveFieldHandle(field.MetadataToken));
    }

    [Fact]
    public void AssemblyPathAndBytesAreThoseOfThisAssembly()
    {
        Assembly assembly = typeof(ActivationLicenseProvider).Assembly;
        string path = (string)SharedHelpers.GetAssemblyPath(assembly);
        Assert.Equal(Path.GetFullPath(assembly.Location), Path.GetFullPath(path));
        Assert.Equal(File.ReadAllBytes(path), SharedHelpers.ReadAllBytes(path));
    }

    [Fact]
    public void AFileThatEndsBeforeItsLengthIsRefusedNotReadForever()
    {
        // A sysfs file reports 4096 bytes and holds fewer, like a file cut short while it is read.
        var read = System.Threading.Tasks.Task.Run(() => ActivationLicenseProvider.ReadFileBytes("/sys/class/net/lo/address"));
        // The 10-second wait turns an endless read into a failed assert rather than a hang; the
        // null result is the refusal.
        Assert.True(read.Wait(10000));
        Assert.Null(read.Result);
    }
}
