/*
 * Priority levels for log messages, with None as the default zero value.
 */
namespace PriraVik.Client.Infrastructure.Adapters.Logging
{
    /// <summary>
    /// Specifies the priority of a log message.
    /// </summary>
    public enum Priority
    {
        None,
        High,
        Medium,
        Low

    };
}
