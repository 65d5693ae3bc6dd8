/*
 * Lists the names of enabled, installed shell extensions, and the content locations of enabled
 * extensions for a content type, through the shell's IVsExtensionManager service. The service is
 * fetched lazily from the global service provider on first use and cached in a field. Both queries
 * start from an empty list and return it unchanged when the service is unavailable. They log any
 * exception silently instead of letting it escape.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.VisualStudio.ExtensionManager;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Telerik.JustCode.Common;
using Telerik.JustCode.Services;

namespace Telerik.JustCode.VS14SpecificIntegration
{
    [Export(typeof(VsExtensionManager))]
    public class Vs14ExtensionManager : VsExtensionManager
    {
        private IVsExtensionManager vsExtensionManager;

        private IVsExtensionManager VsExtensionManager
        {
            get
            {
                if (vsExtensionManager == null)
                {
                    // If the lookup fails, the field stays null, so the service is requested again
                    // on the next access.
                    vsExtensionManager = ServiceProvider.GlobalProvider.GetService(typeof(SVsExtensionManager)) as IVsExtensionManager;
                }

                return vsExtensionManager;
            }
        }

        protected override IEnumerable<string> GetExtensions()
        {
            var result = new List<string>();
            try
            {
                if (this.VsExtensionManager != null)
                {
                    var extensions = this.VsExtensionManager.GetEnabledExtensions();
                    if (extensions == null)
                    {
                        return result;
                    }

                    // Only extensions with an installation date are kept. The query is deferred
                    // and runs during the AddRange below, so its exceptions are still caught.
                    var installedExtensions = extensions.Where(e => e.InstalledOn.HasValue);
                    if (installedExtensions == null)
                    {
                        return result;
                    }

                    // Each name comes from the extension's header.
                    result.AddRange(installedExtensions.Select(s => s.Header.Name));
                }
            }
            catch (Exception e)
            {
                Logger.LogSilently(e);
            }

            return result;
        }

        protected override IEnumerable<string> GetExtensions(string contentTypeName)
        {
            var paths = new List<string>();
            try
            {
                if (this.VsExtensionManager != null)
                {
                    // If the service returns null, AddRange throws ArgumentNullException, which is
                    // logged, and the list stays empty.
                    paths.AddRange(this.VsExtensionManager.GetEnabledExtensionContentLocations(contentTypeName));
                }
            }
            catch (Exception e)
            {
                Logger.LogSilently(e);
            }

            return paths;
        }
    }
}
