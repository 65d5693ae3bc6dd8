// Stand-in for the IDE (Visual Studio): the editor's MEF metadata view of an orderable,
// content-type bound export. No package serves it; the IDE fills it from export attributes.
using System.Collections.Generic;
using Microsoft.VisualStudio.Utilities;

namespace Microsoft.VisualStudio.Text.Utilities
{
    public interface IOrderableContentTypeMetadata : IOrderable
    {
        IEnumerable<string> ContentTypes { get; }
    }
}
