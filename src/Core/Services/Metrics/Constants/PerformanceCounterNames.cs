/*
 * Holds Windows performance counter names. Each must match the system's counter name exactly,
 * including its spacing and symbols such as % and #.
 */
namespace Resto.Front.Api.FenviLix.Core.Services.Metrics.Constants
{
    public static class PerformanceCounterNames
    {
        public const string QueueLength = "Current Queue Length";

        public const string ContentionRate = "Contention Rate / sec";

        public const string LogicalThreads = "# of current logical Threads";

        public const string GCPercentTime = "% Time in GC";

        public const string BytesInAllHeaps = "# Bytes in all Heaps";

        public const string AllocatedBytesSec = "Allocated Bytes/sec";

        public const string Gen2Collections = "# Gen 2 Collections";

        public const string JITPercentTime = "% Time in Jit";

        public const string MethodsJitted = "# of Methods JITted";

        /// <summary>
        /// This counter belongs to the Process category. The other names here belong to the .NET
        /// CLR categories.
        /// </summary>
        public const string ProcessorTime = "% Processor Time";
    }
}
