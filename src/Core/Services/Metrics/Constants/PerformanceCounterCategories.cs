/*
 * Holds Windows performance counter category names: three .NET CLR categories and Process.
 */
namespace Resto.Front.Api.FenviLix.Core.Services.Metrics.Constants
{
    public static class PerformanceCounterCategories
    {
        public const string LocksAndThreads = ".NET CLR LocksAndThreads";

        public const string Memory = ".NET CLR Memory";

        public const string Jit = ".NET CLR JIT";

        public const string Process = "Process";
    }
}
