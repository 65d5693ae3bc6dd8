/*
 * Holds the C# formatter's blank-line style options as a data-contract object made of four
 * learnable on/off switches and fourteen blank-line count options. Each option is a private field
 * with a default value, exposed through a public property that the serializer reads and writes.
 * Nine count options are complex: they pair one sub-option for when the next construct is of the
 * same kind with one for when it is not. The other five each carry a single minimum and maximum.
 * Every count setter first runs the ValidateAndCoerce overload matching the property's static type
 * and then stores the value, and the UI metadata attributes place all options under one group with
 * a 0 to 100 range stepping by 1.
 */
using System.Runtime.Serialization;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.CodeStyleSettings.General.BlankLines;
using Telerik.JustCode.Settings;
using Telerik.JustCode.Settings.Options;

namespace Telerik.JustCode.CodeStyleSettings.CSharp
{
    /// <summary>
    /// An empty Namespace means the contract's XML elements are written without a namespace. As a
    /// result, the element names depend only on the property names.
    /// </summary>
    [DataContract(Namespace = "")]
    public class CSharpFormatterBlankLineSettings : IStandardDiffMergeStrategy
    {
        /// <summary>
        /// This is the group heading that every option's UI metadata attribute uses. Changing it
        /// moves all of these options to a different group in the options UI.
        /// </summary>
        public const string BlankLinesGroupName = "Blank Lines";

        /// <summary>
        /// These three constants are the range and step for every numeric option. They are fed into
        /// each NumericCodeStyleOptionUIMetadata attribute, and ValidateAndCoerce compares counts
        /// against the first two.
        /// </summary>
        private const int MinBlankLinesAllowed = 0;
        private const int MaxBlankLinesAllowed = 100;
        private const int BlankLinesChangeStep = 1;

        /// <summary>
        /// The field is excluded from the contract so that only the property is serialized. The
        /// initializer turns the bool true into a LearnableBoolCodeStyleOption through the type's
        /// implicit conversion.
        /// </summary>
        [IgnoreDataMember]
        private LearnableBoolCodeStyleOption removeExtraLines = true;
        /// <summary>
        /// With EmitDefaultValue set to false, a property holding its type's default (null for a
        /// reference type) is not written at all. When DataContractSerializer reads such a
        /// document, field initializers do not run, so an omitted option is left null rather than
        /// taking the default shown on the field.
        /// </summary>
        [DataMember(EmitDefaultValue=false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", BlankLinesGroupName, "Keep max blank lines in code to 1", AllowEmptyPreview = true)]
        public LearnableBoolCodeStyleOption RemoveExtraLines
        {
            get
            {
                return this.removeExtraLines;
            }
            set
            {
                this.removeExtraLines = value;
            }
        }

        /// <summary>
        /// This switch defaults to on, like RemoveExtraLines and ClosingBraceNoEmptyLine. The
        /// switch-statement option below is the only one of the four that defaults to off.
        /// </summary>
        [IgnoreDataMember]
        private LearnableBoolCodeStyleOption openingBraceNoEmptyLine = true;
        /// <summary>
        /// The order of attributes makes no difference here. The DataMember and UI metadata
        /// attributes appear in either order across these properties with the same effect.
        /// </summary>
        [CodeStyleOptionUIMetadata("C#CodeStyles", BlankLinesGroupName, "An open brace should not be followed by a blank line", AllowEmptyPreview = true)]
        [DataMember(EmitDefaultValue=false)]
        public LearnableBoolCodeStyleOption OpeningBraceNoEmptyLine
        {
            get
            {
                return this.openingBraceNoEmptyLine;
            }
            set
            {
                this.openingBraceNoEmptyLine = value;
            }
        }

        [IgnoreDataMember]
        private LearnableBoolCodeStyleOption closingBraceNoEmptyLine = true;
        [CodeStyleOptionUIMetadata("C#CodeStyles", BlankLinesGroupName, "A closing brace should not be preceded by a blank line", AllowEmptyPreview = true)]
        [DataMember(EmitDefaultValue = false)]
        public LearnableBoolCodeStyleOption ClosingBraceNoEmptyLine
        {
            get
            {
                return this.closingBraceNoEmptyLine;
            }
            set
            {
                this.closingBraceNoEmptyLine = value;
            }
        }

        /// <summary>
        /// The initializer converts false implicitly, so this option starts off. With
        /// EmitDefaultValue set to false, the property is still written whenever it holds a
        /// non-null object, including one that wraps false.
        /// </summary>
        [IgnoreDataMember]
        private LearnableBoolCodeStyleOption blankLineAfterBreakInsideSwitchStatement = false;
        [CodeStyleOptionUIMetadata("C#CodeStyles", BlankLinesGroupName, "Place blank line after break in switch statement", AllowEmptyPreview = true)]
        [DataMember(EmitDefaultValue = false)]
        public LearnableBoolCodeStyleOption BlankLineAfterBreakInsideSwitchStatement
        {
            get
            {
                return this.blankLineAfterBreakInsideSwitchStatement;
            }
            set
            {
                this.blankLineAfterBreakInsideSwitchStatement = value;
            }
        }

        /// <summary>
        /// Fields are the only complex option whose same-kind sub-option is built with 0 and 1
        /// while its other sub-option uses 1 and 1. The event option below is built the same way.
        /// </summary>
        [IgnoreDataMember]
        private BlankLinesCodeStyleOption<ComplexBlankLinesCodeStyleOption> blankLinesAfterField =
            new BlankLinesCodeStyleOption<ComplexBlankLinesCodeStyleOption>
            (new ComplexBlankLinesCodeStyleOption(
                new SimpleBlankLinesCodeStyleOption("If next construct is a field", 0, 1),
                new SimpleBlankLinesCodeStyleOption("If next construct is not a field", 1, 1)));
        /// <summary>
        /// Per the constants above, the UI metadata gives each numeric option the range 0 to 100
        /// with a step of 1. This limits the editor, while ValidateAndCoerce runs on every set,
        /// including sets made during deserialization through the property.
        /// </summary>
        [NumericCodeStyleOptionUIMetadata("C#CodeStyles", BlankLinesGroupName, "Blank lines after Fields", AllowEmptyPreview = true, MinValue = MinBlankLinesAllowed, MaxValue = MaxBlankLinesAllowed, ChangeStep = BlankLinesChangeStep)]
        [DataMember(EmitDefaultValue = false)]
        public BlankLinesCodeStyleOption<ComplexBlankLinesCodeStyleOption> BlankLinesAfterField
        {
            get
            {
                return this.blankLinesAfterField;
            }
            set
            {
                // Validation runs before the field is assigned, so the stored object is the one
                // that was just checked and adjusted. A null value passes through
                // ValidateAndCoerce untouched and is stored as null.
                this.ValidateAndCoerce(value);
                this.blankLinesAfterField = value;
            }
        }

        /// <summary>
        /// Events use the same pattern as fields: 0 and 1 when the next construct is also an event,
        /// and 1 and 1 otherwise.
        /// </summary>
        [IgnoreDataMember]
        private BlankLinesCodeStyleOption<ComplexBlankLinesCodeStyleOption> blankLinesAfterEvent =
            new BlankLinesCodeStyleOption<ComplexBlankLinesCodeStyleOption>
            (new ComplexBlankLinesCodeStyleOption(
                new SimpleBlankLinesCodeStyleOption("If next construct is an event", 0, 1),
                new SimpleBlankLinesCodeStyleOption("If next construct is not an event", 1, 1)));
        [NumericCodeStyleOptionUIMetadata("C#CodeStyles", BlankLinesGroupName, "Blank lines after Events", AllowEmptyPreview = true, MinValue = MinBlankLinesAllowed, MaxValue = MaxBlankLinesAllowed, ChangeStep = BlankLinesChangeStep)]
        [DataMember(EmitDefaultValue = false)]
        public BlankLinesCodeStyleOption<ComplexBlankLinesCodeStyleOption> BlankLinesAfterEvent
        {
            get
            {
                return this.blankLinesAfterEvent;
            }
            set
            {
                this.ValidateAndCoerce(value);
                this.blankLinesAfterEvent = value;
            }
        }

        /// <summary>
        /// From here through the type-and-namespace option, both sub-options are built with 1 and
        /// 1. The same-kind and different-kind cases therefore start out identical.
        /// </summary>
        [IgnoreDataMember]
        private BlankLinesCodeStyleOption<ComplexBlankLinesCodeStyleOption> blankLinesAfterAutoImplementedProperty =
            new BlankLinesCodeStyleOption<ComplexBlankLinesCodeStyleOption>
            (new ComplexBlankLinesCodeStyleOption(
                new SimpleBlankLinesCodeStyleOption("If next construct is an auto-implemented property", 1, 1),
                new SimpleBlankLinesCodeStyleOption("If next construct is not an auto-implemented property", 1, 1)));
        [NumericCodeStyleOptionUIMetadata("C#CodeStyles", BlankLinesGroupName, "Blank lines after Auto-implemented properties", AllowEmptyPreview = true, MinValue = MinBlankLinesAllowed, MaxValue = MaxBlankLinesAllowed, ChangeStep = BlankLinesChangeStep)]
        [DataMember(EmitDefaultValue = false)]
        public BlankLinesCodeStyleOption<ComplexBlankLinesCodeStyleOption> BlankLinesAfterAutoImplementedProperty
        {
            get
            {
                return this.blankLinesAfterAutoImplementedProperty;
            }
            set
            {
                this.ValidateAndCoerce(value);
                this.blankLinesAfterAutoImplementedProperty = value;
            }
        }

        [IgnoreDataMember]
        private BlankLinesCodeStyleOption<ComplexBlankLinesCodeStyleOption> blankLinesAfterProperty =
            new BlankLinesCodeStyleOption<ComplexBlankLinesCodeStyleOption>
            (new ComplexBlankLinesCodeStyleOption(
                new SimpleBlankLinesCodeStyleOption("If next construct is a property", 1, 1),
                new SimpleBlankLinesCodeStyleOption("If next construct is not a property", 1, 1)));
        [NumericCodeStyleOptionUIMetadata("C#CodeStyles", BlankLinesGroupName, "Blank lines after Properties", AllowEmptyPreview = true, MinValue = MinBlankLinesAllowed, MaxValue = MaxBlankLinesAllowed, ChangeStep = BlankLinesChangeStep)]
        [DataMember(EmitDefaultValue = false)]
        public BlankLinesCodeStyleOption<ComplexBlankLinesCodeStyleOption> BlankLinesAfterProperty
        {
            get
            {
                return this.blankLinesAfterProperty;
            }
            set
            {
                this.ValidateAndCoerce(value);
                this.blankLinesAfterProperty = value;
            }
        }

        [IgnoreDataMember]
        private BlankLinesCodeStyleOption<ComplexBlankLinesCodeStyleOption> blankLinesAfterIndexer =
            new BlankLinesCodeStyleOption<ComplexBlankLinesCodeStyleOption>
            (new ComplexBlankLinesCodeStyleOption(
                new SimpleBlankLinesCodeStyleOption("If next construct is an indexer", 1, 1),
                new SimpleBlankLinesCodeStyleOption("If next construct is not an indexer", 1, 1)));
        [NumericCodeStyleOptionUIMetadata("C#CodeStyles", BlankLinesGroupName, "Blank lines after Indexers", AllowEmptyPreview = true, MinValue = MinBlankLinesAllowed, MaxValue = MaxBlankLinesAllowed, ChangeStep = BlankLinesChangeStep)]
        [DataMember(EmitDefaultValue = false)]
        public BlankLinesCodeStyleOption<ComplexBlankLinesCodeStyleOption> BlankLinesAfterIndexer
        {
            get
            {
                return this.blankLinesAfterIndexer;
            }
            set
            {
                this.ValidateAndCoerce(value);
                this.blankLinesAfterIndexer = value;
            }
        }

        /// <summary>
        /// One option covers methods, constructors and destructors together. As a result, a single
        /// setting governs the spacing between any two of these three member kinds.
        /// </summary>
        [IgnoreDataMember]
        private BlankLinesCodeStyleOption<ComplexBlankLinesCodeStyleOption> blankLinesAfterMethodConstructorAndDestructor =
            new BlankLinesCodeStyleOption<ComplexBlankLinesCodeStyleOption>
            (new ComplexBlankLinesCodeStyleOption(
                new SimpleBlankLinesCodeStyleOption("If next construct is Method, Constructor or Destructor", 1, 1),
                new SimpleBlankLinesCodeStyleOption("If next construct is not Method, Constructor or Destructor", 1, 1)));
        [NumericCodeStyleOptionUIMetadata("C#CodeStyles", BlankLinesGroupName, "Blank lines after Methods, Constructors and Destructors", AllowEmptyPreview = true, MinValue = MinBlankLinesAllowed, MaxValue = MaxBlankLinesAllowed, ChangeStep = BlankLinesChangeStep)]
        [DataMember(EmitDefaultValue = false)]
        public BlankLinesCodeStyleOption<ComplexBlankLinesCodeStyleOption> BlankLinesAfterMethodConstructorAndDestructor
        {
            get
            {
                return this.blankLinesAfterMethodConstructorAndDestructor;
            }
            set
            {
                this.ValidateAndCoerce(value);
                this.blankLinesAfterMethodConstructorAndDestructor = value;
            }
        }

        [IgnoreDataMember]
        private BlankLinesCodeStyleOption<ComplexBlankLinesCodeStyleOption> blankLinesAfterDelegate =
            new BlankLinesCodeStyleOption<ComplexBlankLinesCodeStyleOption>
            (new ComplexBlankLinesCodeStyleOption(
                new SimpleBlankLinesCodeStyleOption("If next construct is a delegate", 1, 1),
                new SimpleBlankLinesCodeStyleOption("If next construct is not a delegate", 1, 1)));
        [NumericCodeStyleOptionUIMetadata("C#CodeStyles", BlankLinesGroupName, "Blank lines after Delegates", AllowEmptyPreview = true, MinValue = MinBlankLinesAllowed, MaxValue = MaxBlankLinesAllowed, ChangeStep = BlankLinesChangeStep)]
        [DataMember(EmitDefaultValue = false)]
        public BlankLinesCodeStyleOption<ComplexBlankLinesCodeStyleOption> BlankLinesAfterDelegate
        {
            get
            {
                return this.blankLinesAfterDelegate;
            }
            set
            {
                this.ValidateAndCoerce(value);
                this.blankLinesAfterDelegate = value;
            }
        }

        [IgnoreDataMember]
        private BlankLinesCodeStyleOption<ComplexBlankLinesCodeStyleOption> blankLinesAfterTypeAndNamespace =
            new BlankLinesCodeStyleOption<ComplexBlankLinesCodeStyleOption>
            (new ComplexBlankLinesCodeStyleOption(
                new SimpleBlankLinesCodeStyleOption("If next construct is a type or namespace", 1, 1),
                new SimpleBlankLinesCodeStyleOption("If next construct is not a type or namespace", 1, 1)));
        [NumericCodeStyleOptionUIMetadata("C#CodeStyles", BlankLinesGroupName, "Blank lines after Types (Classes, Structs, Enums, Interfaces) and Namespaces", AllowEmptyPreview = true, MinValue = MinBlankLinesAllowed, MaxValue = MaxBlankLinesAllowed, ChangeStep = BlankLinesChangeStep)]
        [DataMember(EmitDefaultValue = false)]
        public BlankLinesCodeStyleOption<ComplexBlankLinesCodeStyleOption> BlankLinesAfterTypeAndNamespace
        {
            get
            {
                return this.blankLinesAfterTypeAndNamespace;
            }
            set
            {
                this.ValidateAndCoerce(value);
                this.blankLinesAfterTypeAndNamespace = value;
            }
        }

        /// <summary>
        /// Using directives are the only complex option built with 0 and 0 for the same-kind case.
        /// This keeps consecutive using directives free of blank lines by default, while the
        /// directive block is separated from what follows by 1 and 1.
        /// </summary>
        [IgnoreDataMember]
        private BlankLinesCodeStyleOption<ComplexBlankLinesCodeStyleOption> blankLinesAfterUsingDirective =
            new BlankLinesCodeStyleOption<ComplexBlankLinesCodeStyleOption>
            (new ComplexBlankLinesCodeStyleOption(
                new SimpleBlankLinesCodeStyleOption("If next construct is an using directive", 0, 0),
                new SimpleBlankLinesCodeStyleOption("If next construct is not an using directive", 1, 1)));
        [NumericCodeStyleOptionUIMetadata("C#CodeStyles", BlankLinesGroupName, "Blank lines after Using directives", AllowEmptyPreview = true, MinValue = MinBlankLinesAllowed, MaxValue = MaxBlankLinesAllowed, ChangeStep = BlankLinesChangeStep)]
        [DataMember(EmitDefaultValue = false)]
        public BlankLinesCodeStyleOption<ComplexBlankLinesCodeStyleOption> BlankLinesAfterUsingDirective
        {
            get
            {
                return this.blankLinesAfterUsingDirective;
            }
            set
            {
                this.ValidateAndCoerce(value);
                this.blankLinesAfterUsingDirective = value;
            }
        }

        /// <summary>
        /// The five header and region options use the simple shape, which has one minimum and
        /// maximum and no same-kind split. Their label is string.Empty, and each is built with 1
        /// and 1.
        /// </summary>
        [IgnoreDataMember]
        private BlankLinesCodeStyleOption<SimpleBlankLinesCodeStyleOption> blankLinesAfterFileHeader =
            new BlankLinesCodeStyleOption<SimpleBlankLinesCodeStyleOption>(
            new SimpleBlankLinesCodeStyleOption(string.Empty, 1, 1));
        [NumericCodeStyleOptionUIMetadata("C#CodeStyles", BlankLinesGroupName, "Blank lines after File header", AllowEmptyPreview = true, MinValue = MinBlankLinesAllowed, MaxValue = MaxBlankLinesAllowed, ChangeStep = BlankLinesChangeStep)]
        [DataMember(EmitDefaultValue = false)]
        public BlankLinesCodeStyleOption<SimpleBlankLinesCodeStyleOption> BlankLinesAfterFileHeader
        {
            get
            {
                return this.blankLinesAfterFileHeader;
            }
            set
            {
                // This call resolves to the simple overload because of the property's static type.
                // That overload checks both bounds and then reconciles the minimum with the
                // maximum.
                this.ValidateAndCoerce(value);
                this.blankLinesAfterFileHeader = value;
            }
        }

        /// <summary>
        /// The before and after options for region and endregion directives are separate settings.
        /// This allows the spacing on each side of a directive to differ.
        /// </summary>
        [IgnoreDataMember]
        private BlankLinesCodeStyleOption<SimpleBlankLinesCodeStyleOption> blankLinesBeforeRegionDirective =
            new BlankLinesCodeStyleOption<SimpleBlankLinesCodeStyleOption>(
            new SimpleBlankLinesCodeStyleOption(string.Empty, 1, 1));
        [NumericCodeStyleOptionUIMetadata("C#CodeStyles", BlankLinesGroupName, "Blank lines before '#region' directive", AllowEmptyPreview = true, MinValue = MinBlankLinesAllowed, MaxValue = MaxBlankLinesAllowed, ChangeStep = BlankLinesChangeStep)]
        [DataMember(EmitDefaultValue = false)]
        public BlankLinesCodeStyleOption<SimpleBlankLinesCodeStyleOption> BlankLinesBeforeRegionDirective
        {
            get
            {
                return this.blankLinesBeforeRegionDirective;
            }
            set
            {
                this.ValidateAndCoerce(value);
                this.blankLinesBeforeRegionDirective = value;
            }
        }

        [IgnoreDataMember]
        private BlankLinesCodeStyleOption<SimpleBlankLinesCodeStyleOption> blankLinesAfterRegionDirective =
            new BlankLinesCodeStyleOption<SimpleBlankLinesCodeStyleOption>(
            new SimpleBlankLinesCodeStyleOption(string.Empty, 1, 1));
        [NumericCodeStyleOptionUIMetadata("C#CodeStyles", BlankLinesGroupName, "Blank lines after '#region' directive", AllowEmptyPreview = true, MinValue = MinBlankLinesAllowed, MaxValue = MaxBlankLinesAllowed, ChangeStep = BlankLinesChangeStep)]
        [DataMember(EmitDefaultValue = false)]
        public BlankLinesCodeStyleOption<SimpleBlankLinesCodeStyleOption> BlankLinesAfterRegionDirective
        {
            get
            {
                return this.blankLinesAfterRegionDirective;
            }
            set
            {
                this.ValidateAndCoerce(value);
                this.blankLinesAfterRegionDirective = value;
            }
        }

        [IgnoreDataMember]
        private BlankLinesCodeStyleOption<SimpleBlankLinesCodeStyleOption> blankLinesBeforeEndregionDirective =
            new BlankLinesCodeStyleOption<SimpleBlankLinesCodeStyleOption>(
            new SimpleBlankLinesCodeStyleOption(string.Empty, 1, 1));
        [NumericCodeStyleOptionUIMetadata("C#CodeStyles", BlankLinesGroupName, "Blank lines before '#endregion' directive", AllowEmptyPreview = true, MinValue = MinBlankLinesAllowed, MaxValue = MaxBlankLinesAllowed, ChangeStep = BlankLinesChangeStep)]
        [DataMember(EmitDefaultValue = false)]
        public BlankLinesCodeStyleOption<SimpleBlankLinesCodeStyleOption> BlankLinesBeforeEndregionDirective
        {
            get
            {
                return this.blankLinesBeforeEndregionDirective;
            }
            set
            {
                this.ValidateAndCoerce(value);
                this.blankLinesBeforeEndregionDirective = value;
            }
        }

        [IgnoreDataMember]
        private BlankLinesCodeStyleOption<SimpleBlankLinesCodeStyleOption> blankLinesAfterEndregionDirective =
            new BlankLinesCodeStyleOption<SimpleBlankLinesCodeStyleOption>(
            new SimpleBlankLinesCodeStyleOption(string.Empty, 1, 1));
        /// <summary>
        /// This label begins with "BlankLines" where its siblings use "Blank lines". The label is
        /// UI text only, and the serialized name comes from the property.
        /// </summary>
        [NumericCodeStyleOptionUIMetadata("C#CodeStyles", BlankLinesGroupName, "BlankLines after '#endregion' directive", AllowEmptyPreview = true, MinValue = MinBlankLinesAllowed, MaxValue = MaxBlankLinesAllowed, ChangeStep = BlankLinesChangeStep)]
        [DataMember(EmitDefaultValue = false)]
        public BlankLinesCodeStyleOption<SimpleBlankLinesCodeStyleOption> BlankLinesAfterEndregionDirective
        {
            get
            {
                return this.blankLinesAfterEndregionDirective;
            }
            set
            {
                this.ValidateAndCoerce(value);
                this.blankLinesAfterEndregionDirective = value;
            }
        }

        /// <summary>
        /// This overload handles a single count. It returns at once on null, and otherwise compares
        /// value.Value with MinBlankLinesAllowed and MaxBlankLinesAllowed (0 and 100).
        /// </summary>
        private void ValidateAndCoerce(IntSettingsOption value)
        {
            if (value == null)
            {
                return;
            }

            if (value.Value < MinBlankLinesAllowed)
            {
                value = MinBlankLinesAllowed;
            }
            else if (value.Value > MaxBlankLinesAllowed)
            {
                value = MaxBlankLinesAllowed;
            }
        }

        /// <summary>
        /// This overload checks one simple option: both bounds go through the single-count
        /// overload, and then their order is reconciled. It is reached directly from the five
        /// simple setters.
        /// </summary>
        private void ValidateAndCoerce(BlankLinesCodeStyleOption<SimpleBlankLinesCodeStyleOption> value)
        {
            // A null option returns without any change. This lets a setter store null, for example
            // when a contract member is absent or explicitly null.
            if (value == null)
            {
                return;
            }

            // The minimum and the maximum are each checked separately before they are compared.
            // This means the comparison below sees the values as they stand after that step.
            this.ValidateAndCoerce(value.Value.MinBlankLinesAfter);
            this.ValidateAndCoerce(value.Value.MaxBlankLinesAfter);
            // If the minimum exceeds the maximum, the minimum is lowered to the maximum, never the
            // other way round. For example, a minimum of 3 with a maximum of 1 becomes 1 and 1,
            // and a minimum of 0 with a maximum of 2 is left alone.
            if (value.Value.MinBlankLinesAfter > value.Value.MaxBlankLinesAfter)
            {
                value.Value.MinBlankLinesAfter = value.Value.MaxBlankLinesAfter;
            }
        }

        /// <summary>
        /// This overload checks one complex option by running ValidateAndCoerce on both of its
        /// sub-options. It is reached from the nine complex setters.
        /// </summary>
        private void ValidateAndCoerce(BlankLinesCodeStyleOption<ComplexBlankLinesCodeStyleOption> value)
        {
            // A null complex option returns without any change. Its sub-options are only read
            // after this check.
            if (value == null)
            {
                return;
            }

            // The same-kind and different-kind sub-options are checked independently. As a result,
            // each keeps its own minimum and maximum, and neither is adjusted to match the other.
            this.ValidateAndCoerce(value.Value.BlankLinesAfterIfNextConstructIsSimilar);
            this.ValidateAndCoerce(value.Value.BlankLinesAfterIfNextConstructIsDifferent);
        }
    }
}
