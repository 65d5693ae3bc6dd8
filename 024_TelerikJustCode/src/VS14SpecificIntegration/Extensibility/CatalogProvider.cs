/*
 * Adapts the Visual Studio catalog provider to the ICatalogProvider interface, reaching the
 * component model host through an adapter.
 */
using System.ComponentModel.Composition.Primitives;
using Microsoft.VisualStudio.ExtensibilityHosting;
using Telerik.JustCode.Common;
using Telerik.JustCode.Services;

namespace Telerik.JustCode.VS14SpecificIntegration.Extensibility
{
	internal sealed class CatalogProvider : ICatalogProvider
	{
		private readonly VsCatalogProvider catalogProvider;
		public CatalogProvider(ComponentModelHost componentModelHost)
		{
			catalogProvider = new VsCatalogProvider(new ComponentModelHostAdapter(componentModelHost));
		}

		public bool UpdateCache()
		{
			// Short-circuits: when the cache is not dirty, it returns false without attempting an
			// update.
			return catalogProvider.IsCacheDirty && catalogProvider.UpdateCache();
		}

		public ComposablePartCatalog GetCatalog(string catalogName)
		{
			return catalogProvider.GetCatalog(catalogName);
		}
	}
}
