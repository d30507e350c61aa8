/*
 * Output target to which Log passes formatted messages together with their level.
 */
namespace Telmeria.Utility
{
    public interface ILogger
    {
        void Write(LogLevel level, string message);
    }
}
