/*
 * Holds a diagram's title, description and id; a new instance gets a title stamped with the
 * current local time, an empty description and fresh GUID text.
 */
using System;

namespace Telerik.Windows.Diagrams.Core
{
    public sealed class DiagramMetadata
    {
        public DiagramMetadata()
        {
            this.Title = string.Format("Diagram [{0}]", DateTime.Now);
            this.Description = string.Empty;
            this.Id = Guid.NewGuid().ToString();
        }

        public string Title { get; set; }

        public string Description { get; set; }

        public string Id { get; set; }
    }
}
