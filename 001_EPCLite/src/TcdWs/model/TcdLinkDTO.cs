/*
 * Holds a URL and its description, both defaulting to empty.
 */
namespace TcdWs.model
{
    public class TcdLinkDTO
    {
        public string url { get; set; } = "";
        public string description { get; set; } = "";
    }
}
