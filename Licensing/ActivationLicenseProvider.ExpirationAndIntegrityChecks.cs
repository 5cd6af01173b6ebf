/*
 * Declares the counter shared by the timed checks and three further timer-driven checkers.
 * CheckCounter holds a running Count and its Limit; AssemblyCheck, InstanceCheck, ExpirationCheck
 * and IntegrityCheck each keep one. IdleCheck owns a single static System.Threading.Timer whose
 * callback is an instance method. ExpirationCheck and IntegrityCheck have the same shape as
 * InstanceCheck: a static Current, a Timer, the LicenseData and LicenseInfo, an isStopped flag, a
 * type and signature key and data bytes.
 */
using System.Runtime.CompilerServices;

namespace Licensing
{
    internal partial class ActivationLicenseProvider
    {
        internal class CheckCounter
        {
            /// <summary>
            /// Both fields start at 0 and are public to the nested checkers, so each checker
            /// updates its own counter directly.
            /// </summary>
            internal int Count;
            internal int Limit;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public CheckCounter()
            {
            }

            static CheckCounter() => Protection.SharedHelpers.RunSharedSetup();
        }

        private class IdleCheck
        {
            /// <summary>
            /// The Timer is static while OnTimer is an instance method, so the callback it runs is
            /// bound to whichever IdleCheck object created it.
            /// </summary>
            internal static System.Threading.Timer Timer;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public IdleCheck()
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void OnTimer(object state)
            {
            }

            static IdleCheck() => Protection.SharedHelpers.RunSharedSetup();
        }

        internal class ExpirationCheck
        {
            /// <summary>
            /// Static, so the checker stays reachable, and with it its Timer, after the code that
            /// created it returns.
            /// </summary>
            internal static ActivationLicenseProvider.ExpirationCheck Current;
            internal System.Threading.Timer Timer;
            private ActivationLicenseProvider.LicenseData license;
            internal ActivationLicenseProvider.LicenseInfo LicenseInfo;
            internal ActivationLicenseProvider.CheckCounter Counter;
            private bool isStopped;
            private System.Type instanceType;
            private byte[] signatureKey;
            private byte[] signatureData;

            /// <summary>
            /// Takes the same five arguments as the InstanceCheck and IntegrityCheck constructors,
            /// so all three can be built from one set of values.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public ExpirationCheck(ActivationLicenseProvider.LicenseData license, ActivationLicenseProvider.LicenseInfo licenseInfo, System.Type instanceType, byte[] sKey, byte[] sData)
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
                System.DateTime now = System.DateTime.Now;
                bool passed = !(license.Flag03 && license.Date01 < now) && (ulong)now.Ticks >= LicenseInfo.Ticks;
                if (passed)
                {
                    LicenseInfo.Ticks = (ulong)now.Ticks;
                }
                ActivationLicenseProvider.RecordCheck(Counter, license, passed, "The licence has expired or the clock has been turned back.");
            }

            static ExpirationCheck()
            {
                Protection.SharedHelpers.RunSharedSetup();
                Protection.SetupHooks.TriggerSetup();
            }
        }

        internal class IntegrityCheck
        {
            /// <summary>
            /// Like the other checkers, one static Current at a time, keeping its Timer alive
            /// through this reference.
            /// </summary>
            internal static ActivationLicenseProvider.IntegrityCheck Current;
            internal System.Threading.Timer Timer;
            private ActivationLicenseProvider.LicenseData license; 
            internal ActivationLicenseProvider.LicenseInfo LicenseInfo; 
            internal ActivationLicenseProvider.CheckCounter Counter;
            private bool isStopped;
            private System.Type instanceType;
            private byte[] signatureKey;
            private byte[] signatureData;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Stop()
            {
                isStopped = true;
                Timer?.Dispose();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public IntegrityCheck(ActivationLicenseProvider.LicenseData license, ActivationLicenseProvider.LicenseInfo licenseInfo, System.Type instanceType, byte[] sKey, byte[] sData)
            {
                this.license = license;
                this.LicenseInfo = licenseInfo;
                this.instanceType = instanceType;
                this.signatureKey = sKey;
                this.signatureData = sData;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void OnTimer(object state)
            {
                if (isStopped)
                {
                    return;
                }
                bool unchanged = ActivationLicenseProvider.CurrentLicense == license && ActivationLicenseProvider.IsActivated && signatureData.Length == ActivationLicenseProvider.cachedResponse.Length
                    && ActivationLicenseProvider.CompareBytes(signatureData, ActivationLicenseProvider.cachedResponse, 0, 0, signatureData.Length);
                ActivationLicenseProvider.RecordCheck(Counter, license, unchanged, "The licence or its state has been changed.");
            }

            static IntegrityCheck()
            {
                Protection.SharedHelpers.RunSharedSetup();
                Protection.SetupHooks.TriggerSetup();
            }
        }
    }
}
