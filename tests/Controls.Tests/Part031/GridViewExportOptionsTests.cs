using System;
using System.Globalization;
using Telerik.Windows.Controls;
using Xunit;

namespace Controls.Tests.Part031
{
    // The export writer itself holds a GridViewDataControl (PresentationFramework), so Mono cannot load it;
    // these are the WPF-free rules it reads: the CSV delimiters and the group header format.
    public class GridViewExportOptionsTests
    {
        [Fact]
        public void CsvDelimitersFallBackToCommaAndNewLineWhenUnset()
        {
            var options = new GridViewCsvExportOptions();

            Assert.Equal(ExportFormat.Csv, options.Format);
            Assert.Equal(",", options.EffectiveColumnDelimiter);
            Assert.Equal(Environment.NewLine, options.EffectiveRowDelimiter);

            options.ColumnDelimiter = string.Empty;
            Assert.Equal(GridViewCsvExportOptions.DefaultColumnDelimiter, options.EffectiveColumnDelimiter);

            options.ColumnDelimiter = ";";
            options.RowDelimiter = "|";
            Assert.Equal(";", options.EffectiveColumnDelimiter);
            Assert.Equal("|", options.EffectiveRowDelimiter);
        }

        [Theory]
        [InlineData(null, "{0}")]
        [InlineData("", "{0}")]
        [InlineData("N2", "{0:N2}")]
        [InlineData("Total: {0:C}", "Total: {0:C}")]
        public void GroupHeaderFormatBecomesACompositeFormat(string format, string expected)
        {
            Assert.Equal(expected, BindingToExpressionHelper.PrepareStringFormat(format));
            Assert.Equal(string.Format(CultureInfo.InvariantCulture, expected, 1.5), string.Format(CultureInfo.InvariantCulture, BindingToExpressionHelper.PrepareStringFormat(format), 1.5));
        }
    }
}
