/*
 * Settings group filled by Settings from the tcdws_ keys; Variant has no default and stays null
 * until set.
 */
namespace EPCLite.DAL.TcdWs
{
	public class TcdWsSettings
	{
		public string Url { get; set; } = "";
		public string LegacyUrl { get; set; } = "";
		public string AppName { get; set; } = "";
		public bool IsActive { get; set; }
		public string Variant { get; set; }
		public string thumbnail_url_path { get; set; } = "";
		public string image_url_path  { get; set; } = "";
		public bool use_genart_shortcuts { get; set; }
	}
}
