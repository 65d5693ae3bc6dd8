using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Provides read-only access to the data presented in a <see cref="Diagram"/>.
    /// </summary>
    public sealed class ShapeCollection : ReadOnlyCollection<IShape>
    {
        /// <summary>
        /// This wraps the given list without copying it, so changes to that list stay visible here.
        /// </summary>
        public ShapeCollection(IList<IShape> list) : base(list)
        {
        }
    }
}
