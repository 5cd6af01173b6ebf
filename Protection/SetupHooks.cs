/*
 * The static constructor runs the shared routine RunSharedSetup before any member is first used.
 * Both internal methods have empty bodies, so a call to either one only triggers that setup.
 */
namespace Protection
{
    using System.Management;
    using System.ServiceModel;
    using System.Runtime;
    using System.Windows.Forms;
    using System.Security.Cryptography;

    using DevExpress.XtraCharts;

    class SetupHooks
    {
        static bool initialized;

        static SetupHooks()
        {
            SharedHelpers.RunSharedSetup();
        }

        internal static void TriggerSetup()
        {
        }

        internal static void ILGJEELHHLPPMKKCKDNCJIHLPLCCBBNIGDIF(string Base64ValueBase64)
        {
        }

    }
}
