/*
 * Defines the Less formatter's blank-line options for three constructs: rules or mixins, property
 * declarations and variable declarations. Each option pairs a setting used when the next construct
 * is of the same kind with one used when it is not, and starts from the defaults built in the
 * field initializers. Assigning through a property, including during data contract
 * deserialization, first runs ValidateAndCoerce on the new value, which walks down to each simple
 * option. The same bounds constants feed both that check and the UI metadata, so the editor and
 * the validation share the 0 to 100 range.
 */
namespace Telerik.JustCode.CodeStyleSettings.Less
{
    using System.Runtime.Serialization;
    using Telerik.JustCode.CodeStyleSettings.General;
    using Telerik.JustCode.CodeStyleSettings.General.BlankLines;
    using Telerik.JustCode.Settings;
    using Telerik.JustCode.Settings.Options;

    [DataContract(Namespace = "")]
    public class LessFormatterBlankLineSettings : IStandardDiffMergeStrategy
    {
        public const string BlankLinesGroupName = "Blank Lines";

        /// <summary>
        /// These are declared const so the attribute arguments below can use them; they give the
        /// numeric editor its range and step, and the checks in ValidateAndCoerce their limits.
        /// </summary>
        private const int MinBlankLinesAllowed = 0;
        private const int MaxBlankLinesAllowed = 100;
        private const int BlankLinesChangeStep = 1;

        /// <summary>
        /// The backing fields are kept out of serialization and only the public properties are data
        /// members, so serialized values enter through the validating setters rather than being
        /// written straight into these fields.
        /// </summary>
        [IgnoreDataMember]
        private BlankLinesCodeStyleOption<ComplexBlankLinesCodeStyleOption> blankLinesAfterRule = new ComplexBlankLinesCodeStyleOption(
            new SimpleBlankLinesCodeStyleOption("If next construct is a rule / mixin", 0, 1),
            new SimpleBlankLinesCodeStyleOption("If next construct is not a rule / mixin", 1, 1));

        [IgnoreDataMember]
        private BlankLinesCodeStyleOption<ComplexBlankLinesCodeStyleOption> blankLinesAfterDeclaration = new ComplexBlankLinesCodeStyleOption(
            new SimpleBlankLinesCodeStyleOption("If next construct is a property declaration", 0, 0),
            new SimpleBlankLinesCodeStyleOption("If next construct is not a property declaration", 0, 1));

        [IgnoreDataMember]
        private BlankLinesCodeStyleOption<ComplexBlankLinesCodeStyleOption> blankLinesAfterVariableDeclaration = new ComplexBlankLinesCodeStyleOption(
            new SimpleBlankLinesCodeStyleOption("If next construct is a variable declaration", 0, 0),
            new SimpleBlankLinesCodeStyleOption("If next construct is not a variable declaration", 0, 1));

        [NumericCodeStyleOptionUIMetadata("LessCodeStyles", LessFormatterBlankLineSettings.BlankLinesGroupName, "Blank lines after rule / mixin", AllowEmptyPreview = true, MinValue = MinBlankLinesAllowed, MaxValue = MaxBlankLinesAllowed, ChangeStep = BlankLinesChangeStep)]
        [DataMember(EmitDefaultValue = false)]
        public BlankLinesCodeStyleOption<ComplexBlankLinesCodeStyleOption> BlankLinesAfterRule
        {
            get
            {
                return this.blankLinesAfterRule;
            }

            // Validation runs before the store and adjusts the passed object in place, so the
            // caller's instance is the one that is corrected and then kept; a null value skips
            // validation and is stored as null.
            set
            {
                this.ValidateAndCoerce(value);
                this.blankLinesAfterRule = value;
            }
        }

        [NumericCodeStyleOptionUIMetadata("LessCodeStyles", LessFormatterBlankLineSettings.BlankLinesGroupName, "Blank lines after property declaration", AllowEmptyPreview = true, MinValue = MinBlankLinesAllowed, MaxValue = MaxBlankLinesAllowed, ChangeStep = BlankLinesChangeStep)]
        [DataMember(EmitDefaultValue = false)]
        public BlankLinesCodeStyleOption<ComplexBlankLinesCodeStyleOption> BlankLinesAfterDeclaration
        {
            get
            {
                return this.blankLinesAfterDeclaration;
            }

            set
            {
                this.ValidateAndCoerce(value);
                this.blankLinesAfterDeclaration = value;
            }
        }

        [NumericCodeStyleOptionUIMetadata("LessCodeStyles", LessFormatterBlankLineSettings.BlankLinesGroupName, "Blank lines after variable declaration", AllowEmptyPreview = true, MinValue = MinBlankLinesAllowed, MaxValue = MaxBlankLinesAllowed, ChangeStep = BlankLinesChangeStep)]
        [DataMember(EmitDefaultValue = false)]
        public BlankLinesCodeStyleOption<ComplexBlankLinesCodeStyleOption> BlankLinesAfterVariableDeclaration
        {
            get
            {
                return this.blankLinesAfterVariableDeclaration;
            }

            set
            {
                this.ValidateAndCoerce(value);
                this.blankLinesAfterVariableDeclaration = value;
            }
        }

        private void ValidateAndCoerce(IntSettingsOption value)
        {
            if (value == null)
            {
                return;
            }

            if (value.Value < MinBlankLinesAllowed)
            {
                value = MinBlankLinesAllowed;
                return;
            }

            if (value.Value > MaxBlankLinesAllowed)
            {
                value = MaxBlankLinesAllowed;
                return;
            }
        }

        /// <summary>
        /// Checks both ends of a simple option and then keeps the pair ordered: when the minimum
        /// exceeds the maximum, the minimum is lowered to the maximum, so a minimum of 3 with a
        /// maximum of 1 becomes 1 and 1. A null option is left untouched.
        /// </summary>
        private void ValidateAndCoerce(SimpleBlankLinesCodeStyleOption value)
        {
            if (value == null)
            {
                return;
            }

            this.ValidateAndCoerce(value.MinBlankLinesAfter);
            this.ValidateAndCoerce(value.MaxBlankLinesAfter);
            if (value.MinBlankLinesAfter > value.MaxBlankLinesAfter)
            {
                value.MinBlankLinesAfter = value.MaxBlankLinesAfter;
            }
        }

        /// <summary>
        /// This is the entry point for the three setters; it forwards the similar and the different
        /// halves of the wrapped complex option to the simple-option check, and that check
        /// tolerates a null half.
        /// </summary>
        private void ValidateAndCoerce(BlankLinesCodeStyleOption<ComplexBlankLinesCodeStyleOption> value)
        {
            if (value == null)
            {
                return;
            }

            this.ValidateAndCoerce(value.Value.BlankLinesAfterIfNextConstructIsSimilar);
            this.ValidateAndCoerce(value.Value.BlankLinesAfterIfNextConstructIsDifferent);
        }
    }
}
