/*
 * Drives the license checkers by calling OnTimer directly instead of waiting for their timers.
 * ExpirationCheck compares the stored ticks and the license end date and records failures in a
 * CheckCounter, resetting it on a pass. IntegrityCheck compares the provider's cached response
 * bytes with the copy it was built with. ApplyLicense and ClearLicense are private statics reached
 * by reflection; the test checks which checkers ApplyLicense starts and that after ClearLicense
 * they stop counting. Every test restores the static license state in a finally block.
 */
using System;
using System.Reflection;
using Licensing;
using Xunit;

[Collection("LicenseState")]
public class CheckTests
{
    /// <summary>
    /// Invokes a private static provider method that takes a single LicenseData.
    /// </summary>
    private static void CallProvider(string name, ActivationLicenseProvider.LicenseData license)
    {
        typeof(ActivationLicenseProvider).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { license });
    }

    [Fact]
    public void ExpirationCheckResetsOnAPassCountsFailuresBelowTheLimitAndDoesNothingOnceStopped()
    {
        // The EvaluateState tests show that Flag03 is what makes Date01 count as an end date; here
        // that date is still a day away.
        var license = new ActivationLicenseProvider.LicenseData { Flag03 = true, Date01 = DateTime.Now.AddDays(1) };
        var info = new ActivationLicenseProvider.LicenseInfo { Ticks = (ulong)DateTime.Now.Ticks };
        // Count starts at 2 under Limit 3, so a pass visibly resets it and later failures stay
        // below the limit.
        var check = new ActivationLicenseProvider.ExpirationCheck(license, info, null, null, null) { Counter = new ActivationLicenseProvider.CheckCounter { Limit = 3, Count = 2 } };
        ActivationLicenseProvider.CurrentLicense = license;
        try
        {
            // The stored ticks equal the clock and the date is in the future, so the check passes
            // and Count drops from 2 to 0.
            check.OnTimer(null);
            Assert.Equal(0, check.Counter.Count);

            // Stored ticks a day ahead of the current clock count as a failure: Count goes from 0
            // to 1.
            info.Ticks = (ulong)DateTime.Now.AddDays(1).Ticks;
            check.OnTimer(null);
            Assert.Equal(1, check.Counter.Count);

            info.Ticks = 0;
            // With the end date moved into the past the check fails again, from 1 to 2; this is
            // still below Limit 3, so CurrentLicense is kept, as the next assert shows.
            license.Date01 = DateTime.Now.AddDays(-1);
            check.OnTimer(null);
            Assert.Equal(2, check.Counter.Count);
            Assert.Same(license, ActivationLicenseProvider.CurrentLicense);

            // After Stop, OnTimer changes nothing: even with a future date the count stays at 2
            // instead of resetting.
            check.Stop();
            license.Date01 = DateTime.Now.AddDays(1);
            check.OnTimer(null);
            Assert.Equal(2, check.Counter.Count);
        }
        finally
        {
            ActivationLicenseProvider.CurrentLicense = null;
        }
    }

    [Fact]
    public void ApplyLicenseStartsTheCheckersTheLicenceAsksForAndClearLicenseStopsThem()
    {
        // The Current fields are cleared first, so the NotNull asserts prove that ApplyLicense
        // created these checkers.
        ActivationLicenseProvider.InstanceCheck.Current = null;
        ActivationLicenseProvider.ExpirationCheck.Current = null;
        ActivationLicenseProvider.IntegrityCheck.Current = null;
        // These flags lead to an InstanceCheck and an ExpirationCheck but no IntegrityCheck, and
        // Number05 becomes the expiration counter's Limit.
        var license = new ActivationLicenseProvider.LicenseData { Flag07 = true, Flag08 = true, Number04 = 3600, Number05 = 5 };
        try
        {
            CallProvider("ApplyLicense", license);
            Assert.Same(license, ActivationLicenseProvider.CurrentLicense);
            Assert.True(ActivationLicenseProvider.IsActivated);
            Assert.NotNull(ActivationLicenseProvider.InstanceCheck.Current);
            Assert.NotNull(ActivationLicenseProvider.ExpirationCheck.Current);
            Assert.Null(ActivationLicenseProvider.IntegrityCheck.Current);
            Assert.Equal(5, ActivationLicenseProvider.ExpirationCheck.Current.Counter.Limit);
        }
        finally
        {
            // ClearLicense runs in finally so that a failed assert does not leave an applied
            // license behind for other tests.
            CallProvider("ClearLicense", license);
        }
        Assert.Null(ActivationLicenseProvider.CurrentLicense);
        Assert.False(ActivationLicenseProvider.IsActivated);
        // ExpirationCheck.Current is still set after ClearLicense but stopped: ticks at
        // ulong.MaxValue would fail a running check, yet Count stays 0.
        var stopped = ActivationLicenseProvider.ExpirationCheck.Current;
        stopped.LicenseInfo.Ticks = ulong.MaxValue;
        stopped.OnTimer(null);
        Assert.Equal(0, stopped.Counter.Count);
    }

    [Fact]
    public void IntegrityCheckPassesWhileTheStoredLicenceIsUnchangedAndCountsAChange()
    {
        // cachedResponse is the static byte array that IntegrityCheck compares against.
        FieldInfo stored = typeof(ActivationLicenseProvider).GetField("cachedResponse", BindingFlags.NonPublic | BindingFlags.Static);
        var license = new ActivationLicenseProvider.LicenseData();
        // Two length-prefixed blocks: a 4-byte length of 1 followed by 7, then a length of 1
        // followed by 9.
        byte[] bytes = { 1, 0, 0, 0, 7, 1, 0, 0, 0, 9 };
        // The checker gets a clone, so later edits to bytes change only the stored copy.
        var check = new ActivationLicenseProvider.IntegrityCheck(license, new ActivationLicenseProvider.LicenseInfo(), null, null, (byte[])bytes.Clone()) { Counter = new ActivationLicenseProvider.CheckCounter { Limit = 3, Count = 1 } };
        object before = stored.GetValue(null);
        ActivationLicenseProvider.CurrentLicense = license;
        ActivationLicenseProvider.IsActivated = true;
        try
        {
            // The field holds the very array bytes, so changing bytes[4] below changes the cached
            // response but not the checker's own copy.
            stored.SetValue(null, bytes);
            check.OnTimer(null);
            Assert.Equal(0, check.Counter.Count);

            // Index 4 is the first block's single body byte; changing it from 7 to 8 makes the two
            // copies differ, and Count goes from 0 to 1.
            bytes[4] = 8;
            check.OnTimer(null);
            Assert.Equal(1, check.Counter.Count);
        }
        finally
        {
            stored.SetValue(null, before);
            ActivationLicenseProvider.CurrentLicense = null;
            ActivationLicenseProvider.IsActivated = false;
        }
    }
}
