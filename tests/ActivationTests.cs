/*
 * Exercises the SOAP activation path against a local ActivationService that refuses every request.
 * Both the plain ActivationClient and the event-based proxy must surface the service's refusal
 * text. ValidateOnline must turn either a refusal or an unreachable address into
 * LicenseState.Refused with a matching message. The last test checks that the provider's seeded
 * generator repeats for one seed and keeps its documented ranges. The LicenseState collection
 * keeps these tests from running in parallel with other classes that change the provider's static
 * state.
 */
using System;
using System.Threading;
using System.Web.Services.Protocols;
using Licensing;
using Xunit;

[Collection("LicenseState")]
public class ActivationTests
{
    const string Refusal = "Activation refused: this stand-in activation service refuses every activation.";

    /// <summary>
    /// Each test asks TestPorts for its own free port, so servers started by separate tests do not
    /// collide.
    /// </summary>
    static string Address(int port) => "http://127.0.0.1:" + port + "/activation.asmx";

    [Fact]
    public void ClientGetsTheRefusalSyncAndAsync()
    {
        int port = TestPorts.FreePort();
        using (ActivationService.Start(port))
        {
            // ThrowsAny also accepts types derived from SoapException, so the exact fault type the
            // client raises does not matter.
            var e = Assert.ThrowsAny<SoapException>(() => new ActivationLicenseProvider.ActivationClient(Address(port)).Activate(new byte[] { 1, 2 }));
            Assert.Contains(Refusal, e.Message);

            var proxy = new ActivationLicenseProvider.ActivationServiceProxy(Address(port));
            var done = new ManualResetEvent(false);
            ActivationLicenseProvider.ActivateCompletedEventArgs args = null;
            // The handler keeps the event arguments and signals the event; the 20-second wait
            // below turns a completion that never fires into a failed assert rather than a hung
            // test.
            proxy.ActivateCompleted += (sender, a) => { args = a; done.Set(); };
            proxy.ActivateAsync(new byte[] { 3 });
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(20)));
            Assert.Contains(Refusal, args.Error.Message);
            // After a failed call GetResult raises TargetInvocationException instead of returning
            // a value.
            Assert.Throws<System.Reflection.TargetInvocationException>(() => args.GetResult());
        }
    }

    [Theory]
    [InlineData(true, "refused the activation: " + Refusal)]
    [InlineData(false, "can't be reached")]
    public void ValidateOnlineFailsWhenRefusedOrUnreachable(bool listening, string expected)
    {
        int port = TestPorts.FreePort();
        // ServiceAddress is static, so it is saved here and restored in finally for the tests that
        // follow.
        string saved = ActivationLicenseProvider.ServiceAddress;
        ActivationLicenseProvider.ServiceAddress = Address(port);
        // With no server bound to the port the connection fails, which is the "can't be reached"
        // case.
        IDisposable server = listening ? ActivationService.Start(port) : null;
        try
        {
            // Starting from Valid lets the assert below prove that ValidateOnline overwrote the
            // state with Refused.
            var result = LicenseState.Valid;
            var previous = new ActivationLicenseProvider.LicenseData { Text01 = "someone" };
            bool accepted = ActivationLicenseProvider.ValidateOnline(new byte[] { 1 }, new byte[] { 2 }, new byte[] { 3 },
                new ActivationLicenseProvider.LicenseData(), previous, ref result, true);
            Assert.False(accepted);
            Assert.Equal(LicenseState.Refused, result);
            var message = typeof(ActivationLicenseProvider).GetField("licenseMessage", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            Assert.Contains(expected, (string)message.GetValue(null));
        }
        finally
        {
            server?.Dispose();
            ActivationLicenseProvider.ServiceAddress = saved;
        }
    }

    [Fact]
    public void GeneratorRepeatsForOneSeedAndKeepsItsBounds()
    {
        var first = new ActivationLicenseProvider();
        var second = new ActivationLicenseProvider();
        // Both instances get seed 42, so the first seven bytes match; in each round second makes
        // the same set of calls as first, though in a different order.
        first.Reseed(42);
        second.Reseed(42);
        byte[] a = new byte[7], b = new byte[7];
        first.NextBytes(a);
        second.NextBytes(b);
        Assert.Equal(a, b);
        int trues = 0;
        for (int i = 0; i < 1000; i++)
        {
            Assert.Equal(first.NextBool(), second.NextBool());
            Assert.Equal(first.NextUInt(), second.NextUInt());
            int below = first.NextIntBelow(10);
            Assert.InRange(below, 0, 9);
            // A bound of zero yields 0 here, while a negative bound throws, as checked after the
            // loop.
            Assert.Equal(0, first.NextIntBelow(0));
            // The upper bound is exclusive: (-5, 5) gives -5 to 4, and the full int range stops at
            // int.MaxValue - 1.
            Assert.InRange(first.NextIntInRange(-5, 5), -5, 4);
            Assert.InRange(first.NextIntInRange(int.MinValue, int.MaxValue), int.MinValue, int.MaxValue - 1);
            double d = first.NextDouble();
            Assert.True(d >= 0 && d < 1);
            if (second.NextBool()) trues++;
            second.NextIntBelow(10); second.NextIntInRange(-5, 5); second.NextIntBelow(0);
            second.NextIntInRange(int.MinValue, int.MaxValue); second.NextDouble(); first.NextBool();
        }
        // trues counts 1000 draws of second.NextBool, so 350 to 650 is a loose check that true
        // comes up about half the time.
        Assert.InRange(trues, 350, 650);
        Assert.Throws<ArgumentOutOfRangeException>(() => first.NextIntBelow(-1));
        Assert.Throws<ArgumentOutOfRangeException>(() => first.NextIntInRange(3, 2));
        // Equal bounds return that bound, while a minimum above the maximum throws.
        Assert.Equal(3, first.NextIntInRange(3, 3));
    }
}
