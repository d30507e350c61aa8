/*
 * Greeting sent by the server, read from the greeting call.
 */
namespace Telmeria.WS
{
    public class Greeting
    {
        public string Message { get; set; }
        public string Link { get; set; }
        public bool Critical { get; set; }
    }
}
