/*
 * The WCF service contract of the network licence server, as NetworkSessionMonitor's channel and
 * factory use it; it holds only the operations that the session code calls.
 */
namespace AMLGDIIBPENOMJPKJEBKLPHFBCCBGMHEEAMH
{
    [System.ServiceModel.ServiceContract]
    internal interface hKbV0NIkrxmjDtgaD7cJbeLP
    {
    }
}
