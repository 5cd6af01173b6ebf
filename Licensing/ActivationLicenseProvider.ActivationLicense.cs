/*
 * Defines the License object handed back through the System.ComponentModel licensing model: it
 * records its owner, the key string its LicenseKey property exposes, and a Data slot for extra
 * state.
 */
using System.Runtime.CompilerServices;

namespace Licensing
{
    internal partial class ActivationLicenseProvider
    {
        internal class ActivationLicense : System.ComponentModel.License
        {
            private object owner;
            private string key;
            internal object Data;

            /// <summary>
            /// License implements IDisposable, so whoever receives this object from
            /// LicenseManager.Validate is expected to Dispose it when finished.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public ActivationLicense(object owner, string key)
            {
                this.owner = owner;
                this.key = key;
            }

            public override string LicenseKey
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get {
                    return key;
                }
            }

            /// <summary>
            /// Overrides the abstract License.Dispose, the release point for owner, key and Data.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void Dispose()
            {
                owner = null;
                key = null;
                Data = null;
            }

            static ActivationLicense() => Protection.SharedHelpers.RunSharedSetup();
        }
    }
}
