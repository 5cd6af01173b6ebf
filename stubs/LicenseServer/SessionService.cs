// Part of the LicenseServer stand-in (see Program.cs).
internal static class SessionService
{
    internal static System.IDisposable Start(int port)
    {
        throw new System.NotImplementedException();
    }
}
