/*
 * Something with a name; only the Name getter is required.
 */
namespace Telmeria.Hubic.Sync
{
    public interface IContainer
    {
        string Name { get; }
    }
}
