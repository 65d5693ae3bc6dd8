/*
 * Declares the C# formatter's wrapping options as one serializable object: a line-length limit,
 * three on/off switches, and one WrapStyle flag combination per syntax construct. Each field is
 * both a data member, stored under its own name, and a settings-UI entry. Its attribute gives the
 * "C#CodeStyles" category, the shared wrapping group, a label and, for wrap styles, a subgroup
 * naming the construct. Defaults come from field initializers that rely on implicit conversions
 * from bool, int and WrapStyle into the option types.
 */
using System.Runtime.Serialization;
using Telerik.JustCode.CodeStyleSettings.Common;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.Settings;
using Telerik.JustCode.Settings.Options;

namespace Telerik.JustCode.CodeStyleSettings.CSharp
{
    /// <summary>
    /// With an empty namespace, the serialized elements carry no XML namespace. Data member names
    /// are the field names, so renaming a field changes its stored name, and values saved under the
    /// old name no longer map onto it.
    /// </summary>
    [DataContract(Namespace = "")]
    public class CSharpFormatterWrappingSettings : IStandardDiffMergeStrategy
    {
        /// <summary>
        /// Every attribute below passes this constant as its group, so they all land in one
        /// "Wrapping" group. As a public const, its value is copied into any compiled caller, and
        /// those callers must be rebuilt if it changes.
        /// </summary>
        public const string WrappingGroupName = "Wrapping";

        /// <summary>
        /// Holds the same three flags that the anonymous-class and array/collection/object
        /// initializer options pass as UserData to their UI metadata.
        /// </summary>
        const WrapStyle InvalidInitializersWrapStylesOptions =
            WrapStyle.Indent | WrapStyle.IndentAtColumn | WrapStyle.FirstIncluded;

        /// <summary>
        /// Field initializers run before this empty body, so every instance created with new starts
        /// with the defaults below. If the data is read back by DataContractSerializer, no
        /// constructor or initializer runs, and fields absent from the stored data keep their
        /// type's default instead.
        /// </summary>
        public CSharpFormatterWrappingSettings()
        {
        }

        /// <summary>
        /// EmitDefaultValue = false leaves a member out of the serialized output whenever it holds
        /// its type's default value (null if the option type is a class).
        /// </summary>
        [CodeStyleOptionUIMetadata("C#CodeStyles", WrappingGroupName,
            "Enable code wrapping")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableBoolCodeStyleOption EnableCodeWrapping = true;

        /// <summary>
        /// The UI range is 0 to 9999 in steps of 1. The default of 9999 sits at the upper bound,
        /// the largest limit the editor accepts.
        /// </summary>
        [NumericCodeStyleOptionUIMetadata("C#CodeStyles", WrappingGroupName,
            "Max line length", AllowEmptyPreview = true, MinValue = 0, MaxValue = 9999, ChangeStep = 1)]
        [DataMember(EmitDefaultValue = false)]
        public IntSettingsOption MaxLineLength = 9999;

        [CodeStyleOptionUIMetadata("C#CodeStyles", WrappingGroupName,
            "Preserve new lines when wrapping", AllowEmptyPreview = true)]
        [DataMember(EmitDefaultValue = false)]
        public LearnableBoolCodeStyleOption PreserveNewLinesWhenWrapping = true;

        /// <summary>
        /// Like the two switches above, this bool default becomes a LearnableBoolCodeStyleOption
        /// through implicit conversion.
        /// </summary>
        [CodeStyleOptionUIMetadata("C#CodeStyles", WrappingGroupName,
            "Place each statement on a new line")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableBoolCodeStyleOption StatementWrap = true;

        /// <summary>
        /// This is the only wrap default here with no Indent or IndentAtColumn flag; it carries
        /// WhenNeeded alone.
        /// </summary>
        [CodeStyleOptionUIMetadata("C#CodeStyles", WrappingGroupName, "Wrap",
            SubGroupName = "Anonymous class initializers",
            UserData = WrapStyle.Indent | WrapStyle.IndentAtColumn | WrapStyle.FirstIncluded)]
        [DataMember(EmitDefaultValue = false)]
        public LearnableEnumCodeStyleOption<WrapStyle> WrapAnonymousClassInitializerClause = WrapStyle.WhenNeeded;

        /// <summary>
        /// WrapStyle values are combined with bitwise OR. Apart from the anonymous-class option,
        /// each default pairs an indentation flag (Indent or IndentAtColumn) with WhenNeeded or
        /// WrapAllWhenNeeded, and some add FirstIncluded.
        /// </summary>
        [CodeStyleOptionUIMetadata("C#CodeStyles", WrappingGroupName, "Wrap",
            SubGroupName = "Arithmetic and conditional operators")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableEnumCodeStyleOption<WrapStyle> WrapInfixExpressionClause = WrapStyle.IndentAtColumn |
                                                                                   WrapStyle.WhenNeeded;

        [CodeStyleOptionUIMetadata("C#CodeStyles", WrappingGroupName, "Wrap",
            SubGroupName = "Assignment operators")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableEnumCodeStyleOption<WrapStyle> WrapAssignmentClause = WrapStyle.Indent | WrapStyle.WhenNeeded;

        /// <summary>
        /// Besides the anonymous-class option, this is the only one passing UserData, and it adds
        /// FirstIncluded to its default.
        /// </summary>
        [CodeStyleOptionUIMetadata("C#CodeStyles", WrappingGroupName, "Wrap",
            SubGroupName = "Array/collection/object initializers",
            UserData = WrapStyle.Indent | WrapStyle.IndentAtColumn | WrapStyle.FirstIncluded)]
        [DataMember(EmitDefaultValue = false)]
        public LearnableEnumCodeStyleOption<WrapStyle> WrapObjectInitializerClause = WrapStyle.Indent |
                                                                                     WrapStyle.WhenNeeded |
                                                                                     WrapStyle.FirstIncluded;

        [CodeStyleOptionUIMetadata("C#CodeStyles", WrappingGroupName, "Wrap",
            SubGroupName = "Array arguments")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableEnumCodeStyleOption<WrapStyle> WrapArrayArgumentsClause = WrapStyle.Indent | WrapStyle.WhenNeeded;

        /// <summary>
        /// Attribute arguments, chained calls and both 'where' pairs default to WrapAllWhenNeeded;
        /// the other constructs use WhenNeeded.
        /// </summary>
        [CodeStyleOptionUIMetadata("C#CodeStyles", WrappingGroupName, "Wrap",
            SubGroupName = "Attribute(s) arguments")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableEnumCodeStyleOption<WrapStyle> WrapAttributesArgumentsClause = WrapStyle.Indent |
                                                                                       WrapStyle.WrapAllWhenNeeded;

        [CodeStyleOptionUIMetadata("C#CodeStyles", WrappingGroupName, "Wrap",
            SubGroupName = "Chained method invocations")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableEnumCodeStyleOption<WrapStyle> WrapMethodChainingCalls = WrapStyle.IndentAtColumn |
                                                                                 WrapStyle.WrapAllWhenNeeded;

        [CodeStyleOptionUIMetadata("C#CodeStyles", WrappingGroupName, "Wrap",
            SubGroupName = "'for' statement header")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableEnumCodeStyleOption<WrapStyle> WrapForStatementHeaderClause =
            WrapStyle.IndentAtColumn | WrapStyle.WhenNeeded;

        [CodeStyleOptionUIMetadata("C#CodeStyles", WrappingGroupName, "Wrap",
            SubGroupName = "LINQ clauses")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableEnumCodeStyleOption<WrapStyle> WrapLinqClauses = WrapStyle.IndentAtColumn | WrapStyle.WhenNeeded;

        [CodeStyleOptionUIMetadata("C#CodeStyles", WrappingGroupName, "Wrap",
            SubGroupName = "Method declaration type parameters")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableEnumCodeStyleOption<WrapStyle> WrapMethodDeclarationTypeParametersClause =
            WrapStyle.IndentAtColumn | WrapStyle.WhenNeeded;

        [CodeStyleOptionUIMetadata("C#CodeStyles", WrappingGroupName, "Wrap",
            SubGroupName = "Method declaration parameters")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableEnumCodeStyleOption<WrapStyle> WrapMethodDeclarationParametersClause =
            WrapStyle.Indent | WrapStyle.WhenNeeded;

        /// <summary>
        /// The method 'where' clause and its constraints form a pair: the clause defaults to Indent
        /// plus FirstIncluded, while the constraints use IndentAtColumn. The type-declaration pair
        /// below repeats the same defaults.
        /// </summary>
        [CodeStyleOptionUIMetadata("C#CodeStyles", WrappingGroupName, "Wrap",
            SubGroupName = "Method declaration 'where' clause")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableEnumCodeStyleOption<WrapStyle> WrapMethodDeclarationBoundsClause =
            WrapStyle.Indent | WrapStyle.FirstIncluded | WrapStyle.WrapAllWhenNeeded;

        [CodeStyleOptionUIMetadata("C#CodeStyles", WrappingGroupName, "Wrap",
            SubGroupName = "Method declaration 'where' constraints")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableEnumCodeStyleOption<WrapStyle> WrapMethodDeclarationBoundsConstraintClause =
            WrapStyle.IndentAtColumn | WrapStyle.WrapAllWhenNeeded;

        [CodeStyleOptionUIMetadata("C#CodeStyles", WrappingGroupName, "Wrap",
            SubGroupName = "Method invocation type arguments")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableEnumCodeStyleOption<WrapStyle> WrapMethodInvocationTypeArgumentsClause =
            WrapStyle.IndentAtColumn | WrapStyle.WhenNeeded;

        /// <summary>
        /// The trailing "1" is part of the field name and therefore of the stored member name.
        /// </summary>
        [CodeStyleOptionUIMetadata("C#CodeStyles", WrappingGroupName, "Wrap",
            SubGroupName = "Method invocation arguments")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableEnumCodeStyleOption<WrapStyle> WrapMethodInvocationArgumentsClause1 = WrapStyle.Indent |
                                                                                              WrapStyle.WhenNeeded;

        /// <summary>
        /// The ternary option shares its IndentAtColumn | WhenNeeded default with the
        /// infix-operator option, though the two are stored and edited separately.
        /// </summary>
        [CodeStyleOptionUIMetadata("C#CodeStyles", WrappingGroupName, "Wrap",
            SubGroupName = "Ternary operators")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableEnumCodeStyleOption<WrapStyle> WrapTernaryOperator = WrapStyle.IndentAtColumn |
                                                                             WrapStyle.WhenNeeded;

        [CodeStyleOptionUIMetadata("C#CodeStyles", WrappingGroupName, "Wrap",
            SubGroupName = "Type declaration type parameters")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableEnumCodeStyleOption<WrapStyle> WrapClassDeclarationTypeParametersClause =
            WrapStyle.IndentAtColumn | WrapStyle.WhenNeeded;

        /// <summary>
        /// Extends/implements lists default to Indent | WhenNeeded, the same default as method
        /// declaration parameters.
        /// </summary>
        [CodeStyleOptionUIMetadata("C#CodeStyles", WrappingGroupName, "Wrap",
            SubGroupName = "Type declaration extends/implements clause")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableEnumCodeStyleOption<WrapStyle> WrapClassDeclarationsExtendsClause =
            WrapStyle.Indent | WrapStyle.WhenNeeded;

        [CodeStyleOptionUIMetadata("C#CodeStyles", WrappingGroupName, "Wrap",
            SubGroupName = "Type declaration 'where' clause")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableEnumCodeStyleOption<WrapStyle> WrapClassDeclarationBoundsClause =
            WrapStyle.Indent | WrapStyle.FirstIncluded | WrapStyle.WrapAllWhenNeeded;

        /// <summary>
        /// Matches the method-level constraint default, IndentAtColumn | WrapAllWhenNeeded, so both
        /// kinds of 'where' constraints wrap alike until one is changed.
        /// </summary>
        [CodeStyleOptionUIMetadata("C#CodeStyles", WrappingGroupName, "Wrap",
            SubGroupName = "Type declaration 'where' constraints")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableEnumCodeStyleOption<WrapStyle> WrapClassDeclarationBoundsConstraintClause =
            WrapStyle.IndentAtColumn | WrapStyle.WrapAllWhenNeeded;
    }
}
