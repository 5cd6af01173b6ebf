// Stand-in for the licence servers that the runtime talks to: the SOAP activation service and the
// WCF (NetTcp) network licence server. It refuses every activation and every session.
// Usage: LicenseServer <activation port> <session port>; it listens on 127.0.0.1 until Enter or end of input.
internal static class Program
{
    private static void Main(string[] args)
    {
        using (ActivationService.Start(int.Parse(args[0])))
        using (SessionService.Start(int.Parse(args[1])))
        {
            System.Console.WriteLine("LicenseServer listening on 127.0.0.1:" + args[0] + " (activation) and :" + args[1] + " (sessions)");
            System.Console.ReadLine();
        }
    }
}
