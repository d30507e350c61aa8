/*
 * Names one path in a synchronized container by its relative path ("" for the container itself)
 * and its absolute local path.
 */
namespace Telmeria.Hubic.Sync
{
    public class SyncItem
    {
        public string RelativePath { get; }
        public string LocalPath { get; }
        public IContainer IContainer { get; }

        public SyncItem(IContainer container, string relativePath, string localPath)
        {
            IContainer = container;
            RelativePath = relativePath;
            LocalPath = localPath;
        }
    }
}
