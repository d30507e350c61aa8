/*
 * Login and password pair used to log in and kept in the account file; IsEmpty is true when either
 * part is null or empty.
 */
namespace Telmeria.Hubic.Sync
{
    public class Identifiers
    {
        public string Login { get; }
        public string Password { get; }

        public Identifiers(string login, string password)
        {
            Login = login;
            Password = password;
        }

        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(Login) || string.IsNullOrEmpty(Password);
        }
    }
}
