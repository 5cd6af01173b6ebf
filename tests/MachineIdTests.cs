/*
 * Checks the machine id. GetMachineId must give five dash-separated groups of four uppercase hex
 * digits and be the same on every call. The legacy id must be its first three groups. Each builder
 * variant, or setting a flag whose value can be read here, must change the id. Also checks which
 * values mark a virtual machine and which ids count as empty or placeholders.
 */
using Licensing;
using Xunit;

public class MachineIdTests
{
    [Fact]
    public void MachineIdIsStableAndEachFlagSetGivesItsOwnId()
    {
        string id = ActivationLicenseProvider.GetMachineId();
        Assert.Matches("^[0-9A-F]{4}(-[0-9A-F]{4}){4}$", id);
        Assert.Equal(id, ActivationLicenseProvider.GetMachineId());
        // Fourteen characters are the first three groups and their dashes, such as
        // "0A1B-2C3D-4E5F".
        Assert.Equal(id.Substring(0, 14), ActivationLicenseProvider.GetLegacyMachineId());
        string none = ActivationLicenseProvider.BuildMachineId(false, false, false, false, false, false, false);
        Assert.NotEqual(none, ActivationLicenseProvider.BuildMachineId(false, false, false, false, true, false, false));
        Assert.NotEqual(none, ActivationLicenseProvider.BuildExtendedMachineId(false, false, false, false, false, false, false));
        Assert.NotEqual(none, ActivationLicenseProvider.BuildMachineIdHash(false, false, false, false, false, false, false));
    }

    [Fact]
    public void IdentifierThatWmiCannotReadHereAddsNothing()
    {
        // WMI cannot read this value here, so the first flag adds nothing and both builds of the
        // id match.
        Assert.Equal("", ActivationLicenseProvider.GetHardwareValue("cpu"));
        Assert.Equal(ActivationLicenseProvider.BuildMachineId(false, false, false, false, false, false, false),
            ActivationLicenseProvider.BuildMachineId(true, false, false, false, false, false, false));
    }

    [Theory]
    [InlineData("VMware Virtual Ethernet Adapter", true)]
    [InlineData("docker0", true)]
    [InlineData("00:0C:29:12:34:56", true)]
    [InlineData("080027AABBCC", true)]
    [InlineData("Intel(R) Ethernet Connection", false)]
    [InlineData("02FC00000001", false)]
    public void VirtualMachineValuesAreMarked(string value, bool isVirtual)
    {
        // Vendor names and MAC prefixes, written with colons or bare, are both matched; an
        // ordinary adapter name and an unlisted address are not.
        Assert.Equal(isVirtual, ActivationLicenseProvider.IsVirtualMachineValue(value));
    }

    [Theory]
    [InlineData(null, false)]
    [InlineData("  ", false)]
    [InlineData("0000-0000.00:00 0", false)]
    [InlineData("To be filled by O.E.M.", false)]
    [InlineData("none", false)]
    [InlineData("Default string", false)]
    [InlineData("BFEBFBFF000906EA", true)]
    public void IsValidIdRejectsEmptyZeroAndPlaceholderIds(string value, bool valid)
    {
        // Null, blank, all-zero ids with separators, and common firmware placeholders are all
        // rejected.
        Assert.Equal(valid, ActivationLicenseProvider.IsValidId(value));
    }
}
