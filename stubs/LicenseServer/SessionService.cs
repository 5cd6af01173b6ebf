// Part of the LicenseServer stand-in (see Program.cs). It stands in for the network licence server:
// the WCF service (NetTcp, no security) that opens, keeps alive and closes licence sessions. This
// stand-in refuses every session and every keep-alive.
public static class SessionService
{
    internal const string Refusal = "This stand-in licence server refuses every session.";

    [System.ServiceModel.ServiceBehavior(InstanceContextMode = System.ServiceModel.InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
    private class RefusingService : Licensing.ILicenseSessionService
    {
        public string OpenSession(byte[] request, System.Guid clientId)
        {
            throw new System.ServiceModel.FaultException(Refusal);
        }

        public string KeepAlive(string sessionId)
        {
            throw new System.ServiceModel.FaultException(Refusal);
        }

        public void CloseSession(string sessionId)
        {
        }
    }

    public static System.IDisposable Start(int port)
    {
        var host = new System.ServiceModel.ServiceHost(new RefusingService());
        host.AddServiceEndpoint(typeof(Licensing.ILicenseSessionService),
            new System.ServiceModel.NetTcpBinding(System.ServiceModel.SecurityMode.None),
            "net.tcp://127.0.0.1:" + port + "/sessions");
        host.Open();
        return host;
    }
}
