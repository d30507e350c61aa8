/*
 * Checks an email only for shape: exactly one @, no whitespace, and a dot followed by text after
 * the @.
 */
using System.Text.RegularExpressions;

namespace Telmeria.Hubic.Sync.Miscellaneous
{
    public class RegexUtilities
    {
        public bool IsValidEmail(string email)
        {
            return Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}
