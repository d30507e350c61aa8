/*
 * Holds a used amount, a total amount and a flag for no limit.
 */
namespace Telmeria.WS
{
    public class Quota
    {
        public long Used { get; set; }
        public long Total { get; set; }
        public bool Unlimited { get; set; }
    }
}
