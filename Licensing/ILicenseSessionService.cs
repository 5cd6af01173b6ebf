/*
 * The WCF service contract of the network licence server, as NetworkSessionMonitor's channel and
 * factory use it; it holds only the operations that the session code calls. Name keeps the
 * contract name that the server knows it by.
 */
namespace Licensing
{
    [System.ServiceModel.ServiceContract(Name = "hKbV0NIkrxmjDtgaD7cJbeLP")]
    internal interface ILicenseSessionService
    {
        /// <summary>
        /// Opens a session for the licence request and returns its id; a refusal comes back as a
        /// FaultException whose reason says why.
        /// </summary>
        [System.ServiceModel.OperationContract]
        string OpenSession(byte[] request, System.Guid clientId);

        /// <summary>
        /// Keeps the session alive: null when all is well, else a message for the user; a refusal
        /// comes back as a FaultException.
        /// </summary>
        [System.ServiceModel.OperationContract]
        string KeepAlive(string sessionId);

        [System.ServiceModel.OperationContract]
        void CloseSession(string sessionId);
    }
}
