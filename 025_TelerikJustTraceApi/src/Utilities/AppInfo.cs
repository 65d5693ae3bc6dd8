/*
 * A settable record describing one IIS application: site, URL, physical path, pool, URL flag.
 */
namespace Telerik.JustTrace.Api.Utilities {
	public class AppInfo {
		public string SiteName { get; set; }
		public string Url { get; set; }
		public string LocalPath { get; set; }
		public string AppPoolName { get; set; }
		public bool IsHttpUrl { get; set; }

		public AppInfo() {

		}
	}
}
