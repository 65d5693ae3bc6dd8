using System;
using System.Collections.Generic;
using System.Globalization;
using Xunit;

namespace Controls.Tests.Part031
{
    // The clipboard text the grid's Copy writes and its Paste reads (WPF-free; the grid itself holds the clipboard).
    public class GridViewClipboardTests
    {
        private const string Text = "GridViewClipboardText";

        [Fact]
        public void PasteSkipsTheCopiedHeaderLineAndGivesBackValuesThatDoNotConvert()
        {
            string header = GridInternals.CallStatic<string>(Text, "Line", new object[] { "Name", "Age" }, CultureInfo.InvariantCulture);
            string row = GridInternals.CallStatic<string>(Text, "Line", new object[] { "Ann", 30 }, CultureInfo.InvariantCulture);

            var lines = GridInternals.CallStatic<List<string[]>>(Text, "DataLines", header + "\r\n" + row + "\r\n", header);
            Assert.Equal(new[] { new[] { "Ann", "30" } }, lines);

            object[] args = { typeof(int), "Age", CultureInfo.InvariantCulture, null };
            Assert.NotNull(GridInternals.CallStatic<Exception>(Text, "TryConvert", args));
            args[1] = "31";
            Assert.Null(GridInternals.CallStatic<Exception>(Text, "TryConvert", args));
            Assert.Equal(31, args[3]);
        }
    }
}
