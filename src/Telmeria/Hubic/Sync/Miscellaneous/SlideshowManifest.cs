using System.Collections.Generic;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace Telmeria.Hubic.Sync.Miscellaneous
{
    public class SlideshowManifest
    {
        public List<SlideshowImage> Images { get; set; } = new List<SlideshowImage>();

        public static SlideshowManifest Fetch(string url)
        {
            // A manifest that can't be fetched has no images: the welcome pages are then left empty.
            try
            {
                using (WebClient client = new WebClient { Proxy = null, Encoding = Encoding.UTF8 })
                {
                    return JsonConvert.DeserializeObject<SlideshowManifest>(client.DownloadString(url));
                }
            }
            catch (WebException)
            {
                return new SlideshowManifest();
            }
        }
    }
}
