/*
 * Ordered severities; as a minimum level, All passes every message and Off blocks all four of
 * Log's methods.
 */
namespace Telmeria.Utility
{
    public enum LogLevel
    {
        All,
        Debug,
        Info,
        Warn,
        Error,
        Fatal,
        Off
    }
}
