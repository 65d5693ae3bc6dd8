using System.Collections.Generic;
using Microsoft.VisualStudio.ExtensibilityHosting;
using Telerik.JustCode.Common;
using Telerik.JustCode.Services;

namespace Telerik.JustCode.VS14SpecificIntegration.Extensibility
{
	internal class ComponentModelHostAdapter : VsComponentModelHostBase
	{
		private readonly ComponentModelHost host;
		public ComponentModelHostAdapter(ComponentModelHost host)
		{
			this.host = host;
		}

		public override IEnumerable<string> ComponentAssemblies
		{
			get
			{
				return host.ComponentAssemblies;
			}
		}
		public override string CatalogCacheFolder
		{
			get { return host.CatalogCacheFolder; }
		}

		/// <summary>
		/// Only errors reach the log, and only those ShouldLogError accepts; other issue types are
		/// dropped.
		/// </summary>
		public override void ReportIssue(VsComponentModelHostBaseIssueType type, string description, string path)
		{
            if (type == VsComponentModelHostBaseIssueType.Error && ShouldLogError(description))
            {
                Logger.LogError("Reported issue from ComponentModelHostAdapter. Description: {0}. Path: {1}", description, path);
            }
		}

        /// <summary>
        /// Logs errors about the default MEF cache file except when the message says the file could
        /// not be accessed. Matching is on message text, so description must not be null.
        /// </summary>
        private bool ShouldLogError(string description)
        {						
			var isDefaultMEFCacheFileLocked = description.StartsWith("The process cannot access the file");

            // Case-insensitive search for the default cache file path anywhere in the message.
            var isDefaultMEFCacheFile = description.IndexOf(@"mefcache\14.0\Microsoft.VisualStudio.Default.cache", System.StringComparison.OrdinalIgnoreCase) != -1;

            return !isDefaultMEFCacheFileLocked && isDefaultMEFCacheFile;
        }
    }
}
