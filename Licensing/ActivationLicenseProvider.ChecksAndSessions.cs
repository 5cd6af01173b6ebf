/*
 * Declares three periodic checkers and the manager of network license sessions. AssemblyCheck and
 * InstanceCheck each own a System.Threading.Timer, a CheckCounter, an isStopped flag and the
 * LicenseData they guard, with a static Current for the active one; InstanceCheck also keeps a
 * LicenseInfo, a type and the signature key and data it was built with. NetworkSessionMonitor
 * keeps one WCF channel and factory per session in a static dictionary keyed by string, and its
 * static methods start, stop, add and clear sessions by key. A session's timer, ticks, key, port,
 * client id and interval drive its periodic work, and Reconnect and the fault and message handlers
 * react to the channel.
 */
using System.Runtime.CompilerServices;

namespace Licensing
{
    internal partial class ActivationLicenseProvider
    {
        private class AssemblyCheck
        {
            /// <summary>
            /// Static, so only one AssemblyCheck is current at a time and starting another replaces
            /// the reference.
            /// </summary>
            internal static ActivationLicenseProvider.AssemblyCheck Current;
            /// <summary>
            /// A System.Threading.Timer that nothing references can be garbage collected and stop
            /// firing, so keeping it in this field keeps it running; its callbacks run on pool
            /// threads and can still arrive shortly after Dispose.
            /// </summary>
            internal System.Threading.Timer Timer;
            internal ActivationLicenseProvider.CheckCounter Counter;
            private bool isStopped;
            private ActivationLicenseProvider.LicenseData license;
            private System.Reflection.Assembly assembly;

            /// <summary>
            /// Stores only the license and the assembly; Timer and Counter stay null until
            /// something else assigns them.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public AssemblyCheck(ActivationLicenseProvider.LicenseData license, System.Reflection.Assembly asm)
            {
                this.license = license;
                this.assembly = asm;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Stop()
            {
                isStopped = true;
                Timer?.Dispose();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void OnTimer(object state)
            {
                if (isStopped)
                {
                    return;
                }
                string path = (string)Protection.SharedHelpers.GetAssemblyPath(assembly);
                bool unchanged = path.Length > 0 && System.IO.File.GetLastWriteTime(path) <= System.Diagnostics.Process.GetCurrentProcess().StartTime;
                ActivationLicenseProvider.RecordCheck(Counter, license, unchanged, "The program's files have been changed since it started.");
            }

            static AssemblyCheck()
            {
                Protection.SharedHelpers.RunSharedSetup();
                Protection.SetupHooks.TriggerSetup();
            }
        }

        internal class InstanceCheck
        {
            internal static ActivationLicenseProvider.InstanceCheck Current;
            internal System.Threading.Timer Timer;
            internal ActivationLicenseProvider.CheckCounter Counter;
            private bool isStopped;
            private ActivationLicenseProvider.LicenseData license;
            internal ActivationLicenseProvider.LicenseInfo LicenseInfo;
            private System.Type instanceType;
            private byte[] signatureKey;
            private byte[] signatureData;

            /// <summary>
            /// Keeps all five arguments as given; the two arrays are kept by reference, so changes
            /// the caller makes to them later are seen here.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public InstanceCheck(ActivationLicenseProvider.LicenseData license, ActivationLicenseProvider.LicenseInfo licenseInfo, System.Type instanceType, byte[] sKey, byte[] sData)
            {
                this.license = license;
                this.LicenseInfo = licenseInfo;
                this.instanceType = instanceType;
                this.signatureKey = sKey;
                this.signatureData = sData;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Stop()
            {
                isStopped = true;
                Timer?.Dispose();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void OnTimer(object state)
            {
                if (isStopped)
                {
                    return;
                }
                ActivationLicenseProvider.RecordCheck(Counter, license, license.Verify(signatureData), "The licence is no longer valid.");
            }

            static InstanceCheck()
            {
                Protection.SharedHelpers.RunSharedSetup();
                Protection.SetupHooks.TriggerSetup();
            }
        }

        internal class NetworkSessionMonitor
        {
            /// <summary>
            /// Dictionary.Add throws ArgumentException for a key already present and the indexer
            /// throws KeyNotFoundException for a missing one, so AddSession and StopSession must
            /// handle repeated and unknown keys.
            /// </summary>
            private static System.Collections.Generic.Dictionary<string, ActivationLicenseProvider.NetworkSessionMonitor> sessions; 

            internal System.Threading.Timer timer;
            private ulong ticks;
            private byte[] key;
            private int port;
            private string sessionId;
            private System.DateTime startTime;
            private System.Guid clientId;
            private int interval;
            /// <summary>
            /// A WCF channel that has faulted cannot be used again; it has to be aborted and a new
            /// one created from the factory kept beside it.
            /// </summary>
            private ILicenseSessionService channel;
            private ActivationLicenseProvider.LicenseData license;
            private System.ServiceModel.ChannelFactory<ILicenseSessionService> factory;
            /// <summary>
            /// NetTcpBinding, credential, address and server name are internal fields, so a new
            /// channel can be built with the same settings.
            /// </summary>
            internal System.ServiceModel.NetTcpBinding Binding;
            internal System.Net.NetworkCredential Credential;
            internal string Address;
            internal string ServerName;
            private bool isClosed;

            [MethodImpl(MethodImplOptions.NoInlining)]
            private static void ResetLicense(ActivationLicenseProvider.LicenseData license)
            {
                ActivationLicenseProvider.ClearLicense(license);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void StopAll()
            {
                lock (sessions)
                {
                    foreach (ActivationLicenseProvider.NetworkSessionMonitor monitor in sessions.Values)
                        monitor.Stop();
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void StopSession(string key)
            {
                lock (sessions)
                {
                    ActivationLicenseProvider.NetworkSessionMonitor monitor;
                    if (sessions.TryGetValue(key, out monitor))
                    {
                        sessions.Remove(key);
                        monitor.Stop();
                    }
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static int GetSessionCount()
            {
                lock (sessions)
                    return sessions.Count;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void StartAll()
            {
                lock (sessions)
                {
                    foreach (ActivationLicenseProvider.NetworkSessionMonitor monitor in sessions.Values)
                        monitor.Start();
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void StartSession(string key)
            {
                lock (sessions)
                {
                    ActivationLicenseProvider.NetworkSessionMonitor monitor;
                    if (sessions.TryGetValue(key, out monitor))
                        monitor.Start();
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void ClearSessions()
            {
                lock (sessions)
                {
                    StopAll();
                    sessions.Clear();
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void AddSession(string key, ActivationLicenseProvider.NetworkSessionMonitor monitor)
            {
                lock (sessions)
                {
                    ActivationLicenseProvider.NetworkSessionMonitor old;
                    if (sessions.TryGetValue(key, out old) && old != monitor)
                        old.Stop();
                    sessions[key] = monitor;
                }
            }

            /// <summary>
            /// Ten constructor values: timing (ticks, interval), identity (key, clientId,
            /// sessionId, port), the license, and the WCF channel and factory already created by
            /// the caller.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public NetworkSessionMonitor(ulong ticks, byte[] key, System.Guid clientId, int port, string sessionId, int interval, ActivationLicenseProvider.LicenseData license, ILicenseSessionService channel, System.ServiceModel.ChannelFactory<ILicenseSessionService> factory)
            {
                this.ticks = ticks;
                this.key = key;
                this.clientId = clientId;
                this.port = port;
                this.sessionId = sessionId;
                this.interval = interval;
                this.license = license;
                this.channel = channel;
                this.factory = factory;
                this.startTime = System.DateTime.UtcNow;
                if (factory != null)
                {
                    Binding = factory.Endpoint.Binding as System.ServiceModel.NetTcpBinding;
                    Address = factory.Endpoint.Address.Uri.ToString();
                    ServerName = factory.Endpoint.Address.Uri.Host;
                    Credential = factory.Credentials.Windows.ClientCredential;
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Stop()
            {
                if (isClosed)
                    return;
                isClosed = true;
                if (timer != null)
                    timer.Dispose();
                timer = null;
                var communication = channel as System.ServiceModel.ICommunicationObject;
                if (communication == null)
                    return;
                try
                {
                    if (communication.State == System.ServiceModel.CommunicationState.Opened)
                    {
                        channel.CloseSession(sessionId);
                        communication.Close();
                    }
                }
                catch (System.Exception e) when (e is System.ServiceModel.CommunicationException || e is System.TimeoutException)
                {
                    // A channel that cannot close cleanly is aborted below.
                }
                communication.Abort();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void Start()
            {
                isClosed = false;
                if (timer != null)
                    timer.Dispose();
                timer = new System.Threading.Timer(OnTimer, null, interval * 1000, interval * 1000);
            }

            /// <summary>
            /// Aborts the faulted channel, takes a new one from the factory and keeps the session
            /// alive on it at once; OnTimer gets this monitor as its state, so a failure there ends
            /// the session.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void Reconnect()
            {
                var communication = channel as System.ServiceModel.ICommunicationObject;
                if (communication != null)
                    communication.Abort();
                try
                {
                    channel = factory.CreateChannel();
                }
                catch (System.Exception e) when (e is System.ServiceModel.CommunicationException || e is System.TimeoutException || e is System.ObjectDisposedException || e is System.Net.Sockets.SocketException)
                {
                    // Mono's NetTcp connects here; the aborted channel then fails in OnTimer.
                }
                OnTimer(this);
            }

            /// <summary>
            /// Static handlers that get the session through sender, so a single handler serves
            /// every channel in the dictionary.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void OnSessionFault(object sender)
            {
                var monitor = sender as ActivationLicenseProvider.NetworkSessionMonitor;
                if (monitor != null)
                    monitor.Reconnect();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void OnSessionMessage(object sender, string message)
            {
                ActivationLicenseProvider.ShowMessage(message);
            }

            /// <summary>
            /// Keeps the session alive. The timer passes a null state; Reconnect passes the monitor,
            /// and then a failure is not retried. A refusal, or a failure after reconnecting, ends
            /// the session (it is kept under its session id) and resets its licence. A tick that
            /// comes while the last one still waits for the server is skipped.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void OnTimer(object state)
            {
                if (isClosed || !System.Threading.Monitor.TryEnter(this))
                    return;
                try
                {
                    string message = channel.KeepAlive(sessionId);
                    if (message != null)
                        OnSessionMessage(this, message);
                }
                catch (System.Exception e) when (e is System.ServiceModel.CommunicationException || e is System.TimeoutException || e is System.ObjectDisposedException || e is System.IO.IOException || e is System.Net.Sockets.SocketException)
                {
                    if (!(e is System.ServiceModel.FaultException) && state == null)
                    {
                        OnSessionFault(this);
                        return;
                    }
                    StopSession(sessionId);
                    Stop();
                    ResetLicense(license);
                }
                finally
                {
                    System.Threading.Monitor.Exit(this);
                }
            }

            static NetworkSessionMonitor()
            {
                Protection.SharedHelpers.RunSharedSetup();
                Protection.SetupHooks.TriggerSetup();
                // The dictionary is created here, after the two opening calls, so it exists before
                // any static session method can run.
                sessions = new System.Collections.Generic.Dictionary<string, ActivationLicenseProvider.NetworkSessionMonitor>();
            }
        }
    }
}
