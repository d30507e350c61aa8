/*
 * Runs the account operations that need no login. Each call builds a fresh HubicClient on the
 * current ServerUrl option, so a changed server applies to the next call. Regions and cultures are
 * sent as their two-letter ISO codes.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Telmeria.WS;

namespace Telmeria.Hubic.Sync
{
    public class AccountHandler
    {
        public void CreateAccount(string email, string firstName, string lastName, string password, RegionInfo region, CultureInfo culture)
        {
            NewClient().CreateAccount(email, firstName, lastName, password, region.TwoLetterISORegionName, culture.TwoLetterISOLanguageName);
        }

        public void RecoverPasswordFromEmail(string email)
        {
            NewClient().RecoverPassword(email);
        }

        public IEnumerable<Agreement> GetHubicAgreements(RegionInfo region)
        {
            // ToList makes the request run here, not later when the caller enumerates the
            // agreements.
            return NewClient().GetAgreements(region.TwoLetterISORegionName).Select(text => new Agreement(text)).ToList();
        }

        public string GetSlideshowUrl(CultureInfo culture)
        {
            return NewClient().SlideshowManifestUrl(culture.TwoLetterISOLanguageName);
        }

        private static HubicClient NewClient()
        {
            return new HubicClient(GlobalOptions.Instance.ServerUrl);
        }
    }
}
