/*
 * The static constructor runs the shared routine JGPEGLBOMCPHMHHEGANHDFOMOHFPHPEGAOHI before any
 * member is first used. Both internal methods have empty bodies, so a call to either one only
 * triggers that setup.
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
            SharedHelpers.JGPEGLBOMCPHMHHEGANHDFOMOHFPHPEGAOHI();
        }

        internal static void SLV0fFIsptsZtjvFft17()
        {
        }

        internal static void ILGJEELHHLPPMKKCKDNCJIHLPLCCBBNIGDIF(string Base64ValueBase64)
        {
        }

    }
}
