using System.Collections.Generic;
using Telerik.JustCode.CommonLanguageModel.Data;

namespace Telerik.JustCode.Integration.JustMock
{
    /// <summary>What the arrange-mock dialog edits: the members to arrange and the syntax to use.</summary>
    public class ArrangeMockData
    {
        public ArrangeMockData()
        {
            this.Members = new List<MemberData>();
        }

        public IList<MemberData> Members { get; set; }

        public bool UseFluentSyntax { get; set; }
    }

    /// <summary>One mockable member, with the depth of its class in the mocked type's hierarchy.</summary>
    public class MemberData
    {
        public int ClassDepth { get; set; }

        public string ClassTypeFullName { get; set; }

        public string FullName { get; set; }

        public bool ShouldArrange { get; set; }

        public SourceEntity SourceEntity { get; set; }
    }
}
