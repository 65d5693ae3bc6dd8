using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Provides read-only access to the data presented in a <see cref="Diagram"/>.
    /// </summary>
    public sealed class GroupCollection : ReadOnlyCollection<IGroup>
    {
        /// <summary>
        /// This wraps the given list without copying it, so changes to that list stay visible here.
        /// </summary>
        public GroupCollection(IList<IGroup> list) : base(list)
        {
        }
    }
}
