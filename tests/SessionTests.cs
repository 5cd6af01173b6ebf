/*
 * Covers the net.tcp session path against a local SessionService that refuses every session.
 * ValidateOnServer must report the refusal, or an address that can't be reached, set Refused and
 * leave no session registered. NetworkSessionMonitor keeps a static registry of monitors keyed by
 * session name. A started monitor whose keep-alive is refused, or whose server has gone, ends its
 * session, clears CurrentLicense and drops its timer. The registry test reads each monitor's timer
 * field to see whether it is running, and the LicenseState collection keeps these tests serial
 * with the other classes that share this state.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using Licensing;
using Xunit;

[Collection("LicenseState")]
public class SessionTests
{
    static string Address(int port) => "net.tcp://127.0.0.1:" + port + "/sessions";

    [Theory]
    [InlineData(true, "refused the session: This stand-in licence server refuses every session.")]
    [InlineData(false, "can't be reached")]
    public void ValidateOnServerFailsWithTheReason(bool listening, string expected)
    {
        int port = TestPorts.FreePort();
        // ValidateOnServer connects to the static SecondaryAddress, so it is pointed at this
        // test's port.
        ActivationLicenseProvider.SecondaryAddress = Address(port);
        IDisposable server = listening ? SessionService.Start(port) : null;
        try
        {
            var result = LicenseState.Valid;
            string message;
            // The reason for the failure comes back through message, which the assert matches
            // against the expected text.
            bool accepted = ActivationLicenseProvider.ValidateOnServer(new byte[] { 1 }, new byte[] { 2 }, new ActivationLicenseProvider.LicenseData(), null,
                ref result, false, true, out message, SecurityMode.None, null);
            Assert.False(accepted);
            Assert.Contains(expected, message);
            Assert.Equal(LicenseState.Refused, result);
            // A refused attempt leaves the session registry empty.
            Assert.Equal(0, ActivationLicenseProvider.NetworkSessionMonitor.GetSessionCount());
        }
        finally
        {
            server?.Dispose();
        }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void RefusedOrLostKeepAliveEndsTheSessionAndResetsTheLicence(bool serverGone)
    {
        int port = TestPorts.FreePort();
        IDisposable server = SessionService.Start(port);
        {
            // Two-second open and send timeouts bound how long a call to a server that has gone
            // can block.
            var binding = new NetTcpBinding(SecurityMode.None) { OpenTimeout = TimeSpan.FromSeconds(2), SendTimeout = TimeSpan.FromSeconds(2) };
            var factory = new ChannelFactory<ILicenseSessionService>(binding, Address(port));
            var license = new ActivationLicenseProvider.LicenseData();
            var channel = factory.CreateChannel();
            var monitor = new ActivationLicenseProvider.NetworkSessionMonitor(0, new byte[1], Guid.NewGuid(), port, "s1", 1, license, channel, factory);
            // This first call opens the channel while the server is still up; in the serverGone
            // case the server is then shut down, so the later keep-alive fails on a lost
            // connection.
            channel.CloseSession("opens the channel");
            if (serverGone)
                server.Dispose();
            // The registry is cleared first so that the count seen below is only this session.
            ActivationLicenseProvider.NetworkSessionMonitor.ClearSessions();
            ActivationLicenseProvider.CurrentLicense = license;
            try
            {
                ActivationLicenseProvider.NetworkSessionMonitor.AddSession("s1", monitor);
                monitor.Start();
                Assert.Equal(1, ActivationLicenseProvider.NetworkSessionMonitor.GetSessionCount());
                var clock = Stopwatch.StartNew();
                // The loop polls for up to 15 seconds until the monitor has both cleared the
                // license and removed its session.
                while ((ActivationLicenseProvider.CurrentLicense != null || ActivationLicenseProvider.NetworkSessionMonitor.GetSessionCount() != 0) && clock.ElapsedMilliseconds < 15000)
                    Thread.Sleep(50);
                Assert.Null(ActivationLicenseProvider.CurrentLicense);
                Assert.Equal(0, ActivationLicenseProvider.NetworkSessionMonitor.GetSessionCount());
                // A null timer shows the monitor stopped itself.
                Assert.Null(monitor.timer);
            }
            finally
            {
                ActivationLicenseProvider.NetworkSessionMonitor.ClearSessions();
                ActivationLicenseProvider.CurrentLicense = null;
                factory.Abort();
                server.Dispose();
            }
        }
    }

    [Fact]
    public void RegistryCountsReplacesStopsAndClearsSessions()
    {
        Func<ActivationLicenseProvider.NetworkSessionMonitor> make = () =>
            new ActivationLicenseProvider.NetworkSessionMonitor(0, null, Guid.Empty, 0, null, 600, null, null, null);
        ActivationLicenseProvider.NetworkSessionMonitor first = make(), second = make(), third = make();
        ActivationLicenseProvider.NetworkSessionMonitor.ClearSessions();
        try
        {
            ActivationLicenseProvider.NetworkSessionMonitor.AddSession("a", first);
            ActivationLicenseProvider.NetworkSessionMonitor.AddSession("b", second);
            ActivationLicenseProvider.NetworkSessionMonitor.StartAll();
            Assert.Equal(2, ActivationLicenseProvider.NetworkSessionMonitor.GetSessionCount());

            // Adding under an existing name replaces the entry and stops the old monitor: the
            // count stays 2 and first's timer is null.
            ActivationLicenseProvider.NetworkSessionMonitor.AddSession("a", third);
            Assert.Equal(2, ActivationLicenseProvider.NetworkSessionMonitor.GetSessionCount());
            Assert.Null(first.timer);

            // Starting or stopping an unknown name is ignored and leaves the count unchanged.
            ActivationLicenseProvider.NetworkSessionMonitor.StartSession("unknown");
            ActivationLicenseProvider.NetworkSessionMonitor.StopSession("unknown");
            Assert.Equal(2, ActivationLicenseProvider.NetworkSessionMonitor.GetSessionCount());

            // StopSession both stops the monitor and removes it from the registry.
            ActivationLicenseProvider.NetworkSessionMonitor.StopSession("b");
            Assert.Equal(1, ActivationLicenseProvider.NetworkSessionMonitor.GetSessionCount());
            Assert.Null(second.timer);

            ActivationLicenseProvider.NetworkSessionMonitor.StartSession("a");
            Assert.NotNull(third.timer);
            // StopAll stops the timers but keeps the entries, while ClearSessions stops and
            // removes them all.
            ActivationLicenseProvider.NetworkSessionMonitor.StopAll();
            Assert.Null(third.timer);
            Assert.Equal(1, ActivationLicenseProvider.NetworkSessionMonitor.GetSessionCount());

            ActivationLicenseProvider.NetworkSessionMonitor.StartAll();
            ActivationLicenseProvider.NetworkSessionMonitor.ClearSessions();
            Assert.Equal(0, ActivationLicenseProvider.NetworkSessionMonitor.GetSessionCount());
            Assert.Null(third.timer);
        }
        finally
        {
            ActivationLicenseProvider.NetworkSessionMonitor.ClearSessions();
        }
    }
}
