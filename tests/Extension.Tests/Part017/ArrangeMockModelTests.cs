/*
 * Tests ArrangeMockDataModel as a view model over ArrangeMockData. Setting a property writes the
 * value through to the data and raises PropertyChanged only when the value actually changes, both
 * on the model and on each member. Member descriptions are equal and ordered by class depth alone.
 */
using System.Collections.Generic;
using Telerik.JustCode.Integration.JustMock;
using Xunit;

namespace Extension.Tests.Part017
{
    public class ArrangeMockModelTests
    {
        [Fact]
        public void EditsWriteThroughAndNotifyOnlyOnChange()
        {
            var data = new ArrangeMockData();
            data.Members.Add(new MemberData { ClassDepth = 0, ClassTypeFullName = "N.Derived", FullName = "N.Derived.M" });
            data.Members.Add(new MemberData { ClassDepth = 1, ClassTypeFullName = "N.Base", FullName = "N.Base.P" });
            var model = new ArrangeMockDataModel(data);
            var changes = new List<string>();
            model.PropertyChanged += (s, e) => changes.Add(e.PropertyName);
            // Model member 1 wraps data member 1, the base-class member at depth 1.
            model.Members[1].PropertyChanged += (s, e) => changes.Add("member." + e.PropertyName);

            model.UseFluentSyntax = true;
            // The repeated assignments change nothing, so each property is reported once in the
            // expected list.
            model.UseFluentSyntax = true;
            model.Members[1].ShouldArrange = true;
            model.Members[1].ShouldArrange = true;

            Assert.True(data.UseFluentSyntax);
            Assert.True(data.Members[1].ShouldArrange);
            Assert.Equal(new[] { "UseFluentSyntax", "member.ShouldArrange" }, changes);
        }

        [Fact]
        public void MembersGroupByClassDepthOnly()
        {
            var data = new ArrangeMockData();
            data.Members.Add(new MemberData { ClassDepth = 2, ClassTypeFullName = "A" });
            data.Members.Add(new MemberData { ClassDepth = 2, ClassTypeFullName = "B" });
            data.Members.Add(new MemberData { ClassDepth = 0, ClassTypeFullName = "C" });
            var members = new ArrangeMockDataModel(data).Members;

            // Members 0 and 1 differ in type name but share depth 2, so their descriptions are
            // equal.
            Assert.Equal(members[0].Description, members[1].Description);
            Assert.NotEqual(members[0].Description, members[2].Description);
            // Depth 0 sorts before depth 2.
            Assert.True(members[2].Description.CompareTo(members[0].Description) < 0);
            // The description prints the class name even though comparison ignores it.
            Assert.Equal("B", members[1].Description.ToString());
        }
    }
}
