// Part of the LicenseServer stand-in (see Program.cs).
internal static class ActivationService
{
    internal static System.IDisposable Start(int port)
    {
        throw new System.NotImplementedException();
    }
}
