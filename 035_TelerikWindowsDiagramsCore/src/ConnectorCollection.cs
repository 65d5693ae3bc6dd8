using System.Collections.ObjectModel;
using System.Linq;

namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Provides access to a collection of <see cref="IConnector"/> based on their Name property.
    /// </summary>
    public class ConnectorCollection : ObservableCollection<IConnector>
    {
        /// <summary>
        /// Gets the <see cref="IConnector"/> with the specified name.
        /// </summary>
        /// <value><see cref="IConnector"/></value>
        /// <param name="name">The name of the <see cref="IConnector"/>.</param>
        /// <returns>The IConnector with the specified name, or null if no IConnector in the collection has that name.</returns>
        public IConnector this[string name]
        {
            get
            {
                // SingleOrDefault returns null when no connector has the name. It throws
                // InvalidOperationException if two connectors share the name.
                return this.SingleOrDefault(c => c.Name == name);
            }
        }

        /// <summary>
        /// Unlike the indexer, this does not throw when a name is duplicated.
        /// </summary>
        public bool Contains(string name)
        {
            return this.Any(c => c.Name == name);
        }
    }
}
