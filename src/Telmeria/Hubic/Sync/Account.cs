namespace Telmeria.Hubic.Sync
{
    public class Account
    {
        public void ResendActicationEmail()
        {
            Model.Instance.Client.ResendActivation();
        }
    }
}
