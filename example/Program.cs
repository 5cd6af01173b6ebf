// The shortest protected program: it checks its licence at start and runs only when that passes.
// "Example machine-id" prints this machine's id, the one that a machine-locked licence names.
using Licensing;

internal static class Program
{
    private static void Main(string[] args)
    {
        if (args.Length == 1 && args[0] == "machine-id")
        {
            System.Console.WriteLine(ActivationLicenseProvider.GetMachineId());
            return;
        }
        ActivationLicenseProvider.Initialize();
        System.Console.WriteLine("Example runs licensed.");
    }
}
