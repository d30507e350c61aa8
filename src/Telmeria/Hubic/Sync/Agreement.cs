/*
 * Holds one agreement text as returned by the server.
 */
namespace Telmeria.Hubic.Sync
{
    public class Agreement
    {
        public string Text { get; }

        public Agreement(string text)
        {
            Text = text;
        }
    }
}
