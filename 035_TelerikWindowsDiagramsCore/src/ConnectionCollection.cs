using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Provides read-only access to the data presented in a <see cref="Diagram"/>.
    /// </summary>
    public sealed class ConnectionCollection : ReadOnlyCollection<IConnection>
    {
        /// <summary>
        /// This wraps the given list without copying it, so later changes to that list show through
        /// the collection.
        /// </summary>
        public ConnectionCollection(IList<IConnection> list) : base(list)
        {
        }
    }
}
