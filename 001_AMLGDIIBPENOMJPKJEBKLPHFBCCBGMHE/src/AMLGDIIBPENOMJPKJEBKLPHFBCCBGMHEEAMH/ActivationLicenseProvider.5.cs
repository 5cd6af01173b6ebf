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

namespace AMLGDIIBPENOMJPKJEBKLPHFBCCBGMHEEAMH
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
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void OnTimer(object state)
            {
            }

            static AssemblyCheck()
            {
                DGPJDAAPOCINPLCKLEEOMHKMDMBIMAGLFJHC.FONOCBAIJNEJOEMDPJAOMFLCBDIKGEOJEGNF.JGPEGLBOMCPHMHHEGANHDFOMOHFPHPEGAOHI();
                NKLMMHCPDHCKEFAJOAODDGBDFNAMBJHEDMDB.MJKFDPDKEOHLDIGNFLMIMGMFJMCIFJLPCHNK.SLV0fFIsptsZtjvFft17();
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
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void OnTimer(object state)
            {
            }

            static InstanceCheck()
            {
                DGPJDAAPOCINPLCKLEEOMHKMDMBIMAGLFJHC.FONOCBAIJNEJOEMDPJAOMFLCBDIKGEOJEGNF.JGPEGLBOMCPHMHHEGANHDFOMOHFPHPEGAOHI();
                NKLMMHCPDHCKEFAJOAODDGBDFNAMBJHEDMDB.MJKFDPDKEOHLDIGNFLMIMGMFJMCIFJLPCHNK.SLV0fFIsptsZtjvFft17();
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
            private hKbV0NIkrxmjDtgaD7cJbeLP channel;
            private ActivationLicenseProvider.LicenseData license;
            private System.ServiceModel.ChannelFactory<hKbV0NIkrxmjDtgaD7cJbeLP> factory;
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
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void StopAll()
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void StopSession(string key)
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static int GetSessionCount()
            {
                return 0;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void StartAll()
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void StartSession(string key)
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void ClearSessions()
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void AddSession(string key, ActivationLicenseProvider.NetworkSessionMonitor monitor)
            {
            }

            /// <summary>
            /// Ten constructor values: timing (ticks, interval), identity (key, clientId,
            /// sessionId, port), the license, and the WCF channel and factory already created by
            /// the caller.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public NetworkSessionMonitor(ulong ticks, byte[] key, System.Guid clientId, int port, string sessionId, int interval, ActivationLicenseProvider.LicenseData license, hKbV0NIkrxmjDtgaD7cJbeLP channel, System.ServiceModel.ChannelFactory<hKbV0NIkrxmjDtgaD7cJbeLP> factory)
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Stop()
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void Start()
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void Reconnect()
            {
            }

            /// <summary>
            /// Static handlers that get the session through sender, so a single handler serves
            /// every channel in the dictionary.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void OnSessionFault(object sender)
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void OnSessionMessage(object sender, string message)
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void OnTimer(object state)
            {
            }

            static NetworkSessionMonitor()
            {
                DGPJDAAPOCINPLCKLEEOMHKMDMBIMAGLFJHC.FONOCBAIJNEJOEMDPJAOMFLCBDIKGEOJEGNF.JGPEGLBOMCPHMHHEGANHDFOMOHFPHPEGAOHI();
                NKLMMHCPDHCKEFAJOAODDGBDFNAMBJHEDMDB.MJKFDPDKEOHLDIGNFLMIMGMFJMCIFJLPCHNK.SLV0fFIsptsZtjvFft17();
                // The dictionary is created here, after the two opening calls, so it exists before
                // any static session method can run.
                sessions = new System.Collections.Generic.Dictionary<string, ActivationLicenseProvider.NetworkSessionMonitor>();
            }
        }
    }
}
