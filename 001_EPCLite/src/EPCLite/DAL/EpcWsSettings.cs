/*
 * Holds two URL path strings, both empty by default, which Settings fills.
 */
namespace EPCLite.DAL
{
	public class EpcWsSettings
	{
		public string thumbnail_url_path { get; set; } = "";
		public string image_url_path  { get; set; } = "";
	}
}
