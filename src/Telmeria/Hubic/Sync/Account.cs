/*
 * Asks the logged-in client to resend the account's activation email.
 */
namespace Telmeria.Hubic.Sync
{
    public class Account
    {
        public void ResendActivationEmail()
        {
            Model.Instance.Client.ResendActivation();
        }
    }
}
