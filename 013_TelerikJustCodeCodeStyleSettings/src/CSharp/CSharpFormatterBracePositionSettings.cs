/*
 * Collects the C# formatter's brace-placement options, all shown in the "Brace Positions" group of
 * the "C#CodeStyles" page. Most fields choose a BracePosition for one construct, such as a
 * namespace, type, method, property, accessor, lambda or switch, and every one of them defaults to
 * NextLine. The boolean fields control single-line formatting of small blocks, initializers,
 * anonymous methods and anonymous classes, plus extra indentation for some of them. Each field
 * carries a data-member attribute, so these values are what gets persisted and reloaded. The class
 * has no logic of its own.
 */
using System.Runtime.Serialization;
using Telerik.JustCode.CodeStyleSettings.Common;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.Settings;

namespace Telerik.JustCode.CodeStyleSettings.CSharp
{
    [DataContract(Namespace = "")]
    public class CSharpFormatterBracePositionSettings : IStandardDiffMergeStrategy
    {
        /// <summary>
        /// Public so other code can use the same group label, and every option below passes this
        /// constant as its group argument.
        /// </summary>
        public const string BracePositionsGroupName = "Brace Positions";

        /// <summary>
        /// Attribute order on a field has no meaning in C#, so fields that list DataMember first
        /// behave the same as fields that list it second.
        /// </summary>
        [CodeStyleOptionUIMetadata("C#CodeStyles", BracePositionsGroupName, "Format empty blocks or blocks with only one statement inside, on a single line")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableBoolCodeStyleOption FormatSimpleBlocksOnSingleLine = (LearnableBoolCodeStyleOption)false;

        /// <summary>
        /// The initializer, anonymous-method and anonymous-class options each form a trio: a
        /// single-line formatting flag, a brace position and an indent-at flag.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", BracePositionsGroupName, "Format array, object and collection initializers, if placed on a single line")]
        public LearnableBoolCodeStyleOption FormatSingleLineInitializers = (LearnableBoolCodeStyleOption)false;

        /// <summary>
        /// BlockContentsIndent is the only boolean option in this class that starts true; the other
        /// seven start false.
        /// </summary>
        [CodeStyleOptionUIMetadata("C#CodeStyles", BracePositionsGroupName, "Indent block contents when brace positions are next line indented")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableBoolCodeStyleOption BlockContentsIndent = (LearnableBoolCodeStyleOption)true;

        /// <summary>
        /// The cast from BracePosition.NextLine relies on a user-defined explicit conversion from
        /// the enum value, declared on the generic option type.
        /// </summary>
        [CodeStyleOptionUIMetadata("C#CodeStyles", BracePositionsGroupName, "Array, object and collection initializer")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableEnumCodeStyleOption<BracePosition> ArrayObjectAndCollectionInitializerBracePosition = (LearnableEnumCodeStyleOption<BracePosition>)BracePosition.NextLine;

        [CodeStyleOptionUIMetadata("C#CodeStyles", BracePositionsGroupName, "Indent at initializer")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableBoolCodeStyleOption IndentAtInitializer = (LearnableBoolCodeStyleOption)false;

        /// <summary>
        /// With DataContractSerializer and no Order given, members are written in alphabetical
        /// order of their names, not in the order they appear here.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", BracePositionsGroupName, "Namespace")]
        public LearnableEnumCodeStyleOption<BracePosition> NamespaceBracePosition = (LearnableEnumCodeStyleOption<BracePosition>)BracePosition.NextLine;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", BracePositionsGroupName, "Type")]
        public LearnableEnumCodeStyleOption<BracePosition> TypeBracePosition = (LearnableEnumCodeStyleOption<BracePosition>)BracePosition.NextLine;

        [CodeStyleOptionUIMetadata("C#CodeStyles", BracePositionsGroupName, "Method")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableEnumCodeStyleOption<BracePosition> MethodBracePosition = (LearnableEnumCodeStyleOption<BracePosition>)BracePosition.NextLine;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", BracePositionsGroupName, "Format anonymous method body, if placed on a single line")]
        public LearnableBoolCodeStyleOption FormatSingleLineAnonymousMethods = (LearnableBoolCodeStyleOption)false;
        
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", BracePositionsGroupName, "Anonymous method")]
        public LearnableEnumCodeStyleOption<BracePosition> AnonymousMethodBracePosition = (LearnableEnumCodeStyleOption<BracePosition>)BracePosition.NextLine;
        
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", BracePositionsGroupName, "Indent at anonymous method")]
        public LearnableBoolCodeStyleOption IndentAtAnonymousMethod = (LearnableBoolCodeStyleOption)false;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", BracePositionsGroupName, "Lambda expression")]
        public LearnableEnumCodeStyleOption<BracePosition> LambdaExpressionBracePosition = (LearnableEnumCodeStyleOption<BracePosition>)BracePosition.NextLine;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", BracePositionsGroupName, "Property")]
        public LearnableEnumCodeStyleOption<BracePosition> PropertyBracePosition = (LearnableEnumCodeStyleOption<BracePosition>)BracePosition.NextLine;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", BracePositionsGroupName, "Indexer")]
        public LearnableEnumCodeStyleOption<BracePosition> IndexerBracePosition = (LearnableEnumCodeStyleOption<BracePosition>)BracePosition.NextLine;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", BracePositionsGroupName, "Accessor")]
        public LearnableEnumCodeStyleOption<BracePosition> AccessorBracePosition = (LearnableEnumCodeStyleOption<BracePosition>)BracePosition.NextLine;

        [CodeStyleOptionUIMetadata("C#CodeStyles", BracePositionsGroupName, "Case label")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableEnumCodeStyleOption<BracePosition> CaseLabelBracePosition = (LearnableEnumCodeStyleOption<BracePosition>)BracePosition.NextLine;

        [CodeStyleOptionUIMetadata("C#CodeStyles", BracePositionsGroupName, "Switch statement")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableEnumCodeStyleOption<BracePosition> SwitchStatementBracePosition = (LearnableEnumCodeStyleOption<BracePosition>)BracePosition.NextLine;

        [CodeStyleOptionUIMetadata("C#CodeStyles", BracePositionsGroupName, "Format anonymous class body, if placed on a single line")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableBoolCodeStyleOption FormatSingleLineAnonymousClasses = (LearnableBoolCodeStyleOption)false;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", BracePositionsGroupName, "Anonymous class")]
        public LearnableEnumCodeStyleOption<BracePosition> AnonymousClassBracePosition = (LearnableEnumCodeStyleOption<BracePosition>)BracePosition.NextLine;

        [CodeStyleOptionUIMetadata("C#CodeStyles", BracePositionsGroupName, "Indent at anonymous class")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableBoolCodeStyleOption IndentAtAnonymousClass = (LearnableBoolCodeStyleOption)false;
        
        /// <summary>
        /// If these settings are read back with DataContractSerializer, field initializers do not
        /// run. A member missing from the stored data is therefore left at its CLR default rather
        /// than the NextLine value shown.
        /// </summary>
        [CodeStyleOptionUIMetadata("C#CodeStyles", BracePositionsGroupName, "Blocks")]
        [DataMember(EmitDefaultValue = false)]
        public LearnableEnumCodeStyleOption<BracePosition> BlocksBracePosition = (LearnableEnumCodeStyleOption<BracePosition>)BracePosition.NextLine;
    }
}
