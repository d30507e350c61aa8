/*
 * Carries a remote file's path, its size and an Md5 string.
 */
namespace Telmeria.WS
{
    public class RemoteFile
    {
        public string Path { get; set; }
        public long Size { get; set; }
        public string Md5 { get; set; }
    }
}
