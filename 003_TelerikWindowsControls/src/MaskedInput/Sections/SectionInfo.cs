using Telerik.Windows.Controls.MaskedInput.Tokens.Modifier;

namespace Telerik.Windows.Controls.MaskedInput.Sections
{
    /// <summary>
    /// A run of mask tokens and where it stands in the masked text.
    /// </summary>
    internal class SectionInfo
    {
        public SectionInfo(string format)
        {
            this.Format = format;
        }

        public string Format { get; private set; }

        public int StartPosition { get; set; }

        public int EndPosition { get; set; }
    }

    /// <summary>
    /// A text section; its optional formatting rule changes the case of what is typed in it.
    /// </summary>
    internal class TextualSectionInfo : SectionInfo
    {
        public TextualSectionInfo(string format)
            : base(format)
        {
        }

        public IModifierTokenValidationRule FormattingRule { get; set; }
    }
}
