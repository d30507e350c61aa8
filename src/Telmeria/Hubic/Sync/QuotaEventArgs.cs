/*
 * Quota data sent with QuotaEvent: whether the account is limited or unlimited, with the used and
 * total amounts reported by the server.
 */
using System;

namespace Telmeria.Hubic.Sync
{
    public class QuotaEventArgs : EventArgs
    {
        public enum AccountType { Limited, Unlimited }

        public AccountType Account { get; }
        public long Used { get; }
        public long Total { get; }

        public QuotaEventArgs(AccountType account, long used, long total)
        {
            Account = account;
            Used = used;
            Total = total;
        }
    }
}
