/*
 * Runs editor-kind text through the converter with null context and culture, and checks flag
 * combinations, case, null input and unknown names.
 */
using System;
using Telerik.Windows.Controls.Diagrams.Extensions;
using Xunit;

namespace Controls.Tests.Part030
{
    // The XAML text of the settings pane's editor kinds (WPF-free).
    public class EditItemTypeTypeConverterTests
    {
        private static object Convert(string text)
        {
            return new EditItemTypeTypeConverter().ConvertFrom(null, null, text);
        }

        [Fact]
        public void ListedNamesGiveTheirFlagsIgnoringCase()
        {
            Assert.Equal(EditItemType.Shapes | EditItemType.Connections, Convert("Shapes, Connections"));
            Assert.Equal(EditItemType.Shapes, Convert("shapes"));
            // Null text gives None rather than an error.
            Assert.Equal(EditItemType.None, Convert(null));
        }

        [Fact]
        public void UnknownNameThrows()
        {
            // One unknown name in the list makes the whole conversion throw.
            Assert.Throws<ArgumentException>(() => Convert("Shapes, Nodes"));
        }
    }
}
