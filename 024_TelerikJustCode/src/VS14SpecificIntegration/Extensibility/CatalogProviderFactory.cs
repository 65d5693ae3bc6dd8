/*
 * MEF-exported factory that builds a new catalog provider for each host it is given.
 */
using System.ComponentModel.Composition;
using Telerik.JustCode.Services;

namespace Telerik.JustCode.VS14SpecificIntegration.Extensibility
{
	[Export(typeof(ICatalogProviderFactory))]
	internal sealed class CatalogProviderFactory : ICatalogProviderFactory
	{
		public ICatalogProvider Create(ComponentModelHost host)
		{
			return new CatalogProvider(host);
		}
	}
}
