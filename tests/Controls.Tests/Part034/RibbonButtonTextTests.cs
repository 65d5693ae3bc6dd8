/*
 * Exercises the internal static SplitText, which writes a caption's two text rows to out
 * parameters. A Large button with splitting on breaks at the space nearest the middle. Medium
 * keeps the whole caption on the first row, Small shows no text, and a null caption gives two
 * empty rows.
 */
using Xunit;

namespace Controls.Tests.Part034
{
    // How a ribbon button's caption is laid out in its two text rows for each button size.
    public class RibbonButtonTextTests
    {
        /// <summary>
        /// Reflection copies out-parameter results back into the args array, so slots 3 and 4 start
        /// as null and are read after the call.
        /// </summary>
        private static string[] Split(string text, string size, bool isTextSplit)
        {
            // The ButtonSize value is parsed from its name because the enum type is internal to
            // the ribbon assembly.
            var args = new object[] { text, RibbonInternals.Enum("Telerik.Windows.Controls.ButtonSize", size), isTextSplit, null, null };
            RibbonInternals.CallStatic("Telerik.Windows.Controls.RibbonView.RibbonButtonUtils", "SplitText", args);
            return new[] { (string)args[3], (string)args[4] };
        }

        [Fact]
        public void LargeButtonSplitsItsCaptionAtTheSpaceNearestTheMiddle()
        {
            Assert.Equal(new[] { "Paste", "Special" }, Split("Paste Special", "Large", true));
            // The 19-character caption has spaces at 6 and 14 around a middle of 9.5. Space 6 is
            // 3.5 away and space 14 is 4.5 away, so the break falls after "Format".
            Assert.Equal(new[] { "Format", "Painter Tool" }, Split("Format Painter Tool", "Large", true));
        }

        [Fact]
        public void LineBreaksBecomeSpacesBeforeSplitting()
        {
            Assert.Equal(new[] { "Paste", "Special" }, Split("Paste\r\nSpecial", "Large", true));
            // A line break is turned into a space: the Large caption still splits into two words,
            // while the Medium caption reads as one row.
            Assert.Equal(new[] { "Paste Special", string.Empty }, Split("Paste\nSpecial", "Medium", true));
        }

        [Fact]
        public void UnsplitMediumAndSmallCaptions()
        {
            // With isTextSplit false, even a Large button keeps the whole caption on its first
            // row.
            Assert.Equal(new[] { "Paste Special", string.Empty }, Split("Paste Special", "Large", false));
            // A single word has no space to break at, so the second row stays empty.
            Assert.Equal(new[] { "Paste", string.Empty }, Split("Paste", "Large", true));
            Assert.Equal(new[] { "Paste Special", string.Empty }, Split("Paste Special", "Medium", true));
            Assert.Equal(new[] { string.Empty, string.Empty }, Split("Paste Special", "Small", true));
            Assert.Equal(new[] { string.Empty, string.Empty }, Split(null, "Large", true));
        }
    }
}
