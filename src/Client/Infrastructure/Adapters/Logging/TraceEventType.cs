/*
 * Categories of events for logging; each value is a distinct power of two, from Critical at 1 to
 * Transfer at 4096.
 */
namespace PriraVik.Client.Infrastructure.Adapters.Logging
{
    /// <summary>
    /// Lists the categories of events that can be logged.
    /// </summary>
    public enum TraceEventType
    {
        Critical = 1,
        Error = 2,
        Warning = 4,
        Information = 8,
        Verbose = 16,
        Start = 256,
        Stop = 512,
        Suspend = 1024,
        Resume = 2048,
        Transfer = 4096
    };
}
