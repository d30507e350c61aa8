/*
 * One slideshow entry read from the manifest JSON: an image URL and a time value.
 */
namespace Telmeria.Hubic.Sync.Miscellaneous
{
    public class SlideshowImage
    {
        public string Url { get; set; }
        public double Time { get; set; }
    }
}
