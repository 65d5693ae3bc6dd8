using Telerik.Windows.Controls;
using Xunit;

namespace Controls.Tests.Part031
{
    // The export writer itself holds a GridViewDataControl (PresentationFramework), so Mono cannot load it;
    // this is a WPF-free rule it reads: the group header format.
    public class GridViewExportOptionsTests
    {
        [Theory]
        [InlineData(null, "{0}")]
        [InlineData("", "{0}")]
        [InlineData("N2", "{0:N2}")]
        [InlineData("Total: {0:C}", "Total: {0:C}")]
        public void GroupHeaderFormatBecomesACompositeFormat(string format, string expected)
        {
            Assert.Equal(expected, BindingToExpressionHelper.PrepareStringFormat(format));
        }
    }
}
