/*
 * Checks the internal converter that turns a comma-separated order string into an int array. It
 * tolerates spaces around entries, rejects empty or differently separated entries with
 * FormatException, and converts only from strings.
 */
using System;
using System.ComponentModel;
using Xunit;

namespace Controls.Tests.Part034
{
    // The compressed order of RadOrderedWrapPanel ("2,0,1": the child indexes in the order they are laid out
    // when the panel is compressed) is read by this converter.
    public class CompressedItemsOrderTypeConverterTests
    {
        private static TypeConverter NewConverter()
        {
            // RibbonInternals.New passes nonPublic as true, so a non-public parameterless
            // constructor can be used.
            return (TypeConverter)RibbonInternals.New("Telerik.Windows.Controls.CompressedItemsOrderTypeConverter");
        }

        [Fact]
        public void OrderStringBecomesTheChildIndexes()
        {
            var converter = NewConverter();

            Assert.Equal(new[] { 2, 0, 1 }, (int[])converter.ConvertFrom("2,0,1"));
            Assert.Equal(new[] { 2, 0 }, (int[])converter.ConvertFrom("2, 0"));
        }

        [Theory]
        [InlineData("")]
        [InlineData("1,,2")]
        [InlineData("1;2")]
        public void EmptyOrForeignEntriesAreRejected(string order)
        {
            // The empty string, an empty middle entry and a semicolon separator all fail to parse;
            // none is read as zero or skipped.
            Assert.Throws<FormatException>(() => NewConverter().ConvertFrom(order));
        }

        [Fact]
        public void OnlyStringsAreConverted()
        {
            var converter = NewConverter();

            Assert.True(converter.CanConvertFrom(typeof(string)));
            Assert.False(converter.CanConvertFrom(typeof(int)));
            // The refusal in ConvertFrom matches CanConvertFrom returning false for int.
            Assert.Throws<NotSupportedException>(() => converter.ConvertFrom(5));
        }
    }
}
