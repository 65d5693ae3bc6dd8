/*
 * Checks text conversion for the InvalidMaskBehavior flags, through TypeDescriptor and through the
 * converter class directly, and for the controls' TimeSpanConverter.
 */
using System;
using System.ComponentModel;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.MaskedInput.Validation;
using Xunit;

namespace Controls.Tests.Part003
{
    public class ConverterTests
    {
        [Fact]
        public void InvalidMaskBehaviorTextGivesTheFlags()
        {
            var converter = TypeDescriptor.GetConverter(typeof(InvalidMaskBehavior));

            // The names are split on " | " and combined into one flags value, so "LoseFocus |
            // ShowErrorMessage" gives both bits set.
            Assert.Equal(InvalidMaskBehavior.LoseFocus | InvalidMaskBehavior.ShowErrorMessage, converter.ConvertFrom("LoseFocus | ShowErrorMessage"));
            Assert.Equal(default(InvalidMaskBehavior), converter.ConvertFrom("None"));
            // An empty string is not an error: like "None", it gives the enum's zero value.
            Assert.Equal(default(InvalidMaskBehavior), converter.ConvertFrom(string.Empty));
        }

        [Fact]
        public void UnknownOrMiscasedBehaviorNameIsRejected()
        {
            var converter = new InvalidMaskBehaviorTypeConverter();

            // One unknown name makes the whole text fail, even when the name before it is valid.
            Assert.Throws<FormatException>(() => converter.ConvertFrom("LoseFocus | Blink"));
            // Names are matched case-sensitively, so a lowercase spelling is rejected like an
            // unknown name.
            Assert.Throws<FormatException>(() => converter.ConvertFrom("keepfocus"));
        }

        [Fact]
        public void TimeSpanConverterParsesTimeText()
        {
            var converter = new Telerik.Windows.Controls.TimeSpanConverter();

            Assert.True(converter.CanConvertFrom(typeof(string)));
            // The converter accepts only string input, so an int source is refused before any
            // conversion is tried.
            Assert.False(converter.CanConvertFrom(typeof(int)));
            Assert.Equal(new TimeSpan(14, 30, 0), converter.ConvertFrom("14:30"));
            Assert.Throws<FormatException>(() => converter.ConvertFrom("half past two"));
        }
    }
}
