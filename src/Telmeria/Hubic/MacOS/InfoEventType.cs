/*
 * Lists the kinds of info event, with Unknown first as zero.
 */
namespace Telmeria.Hubic.MacOS
{
    public enum InfoEventType
    {
        Unknown = 0,
        Info,
        Warning,
        Error
    }
}
