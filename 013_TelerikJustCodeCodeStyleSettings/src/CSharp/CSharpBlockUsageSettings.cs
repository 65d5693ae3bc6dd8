/*
 * Holds the C# block-usage preferences for if-else, for, foreach, while, do, using and fixed
 * statements as seven serializable options, each starting at BlockUsageBehavior.Always. Each
 * option carries two attributes: one for data-contract serialization, and UI metadata that files
 * it under the General group and the Block usage subgroup.
 */
using System.Runtime.Serialization;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.Settings;

namespace Telerik.JustCode.CodeStyleSettings.CSharp
{
    /// <summary>
    /// The contract namespace is the empty string, so members are written without an XML namespace;
    /// changing it changes the names a reader of stored settings has to expect.
    /// </summary>
    [DataContract(Namespace = "")]
    public class CSharpBlockUsageSettings : IStandardDiffMergeStrategy
    {
        /// <summary>
        /// These are const rather than readonly because attribute arguments must be compile-time
        /// constants, and all seven attributes below share them.
        /// </summary>
        private const string GeneralGroupName = "General";
        private const string BlockUsageGroupName = "Block usage";

        /// <summary>
        /// EmitDefaultValue = false leaves the member out of the output when it holds its type's
        /// default value. The enum value on the right is turned into the option type by an implicit
        /// conversion that LearnableEnumCodeStyleOption must define.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", GeneralGroupName, BlockUsageGroupName, "Use blocks in if-else statements", AllowEmptyPreview = true)]
        public LearnableEnumCodeStyleOption<BlockUsageBehavior> IfStatements = BlockUsageBehavior.Always;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", GeneralGroupName, BlockUsageGroupName, "Use blocks in for statements", AllowEmptyPreview = true)]
        public LearnableEnumCodeStyleOption<BlockUsageBehavior> ForStatements = BlockUsageBehavior.Always;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", GeneralGroupName, BlockUsageGroupName, "Use blocks in foreach statements", AllowEmptyPreview = true)]
        public LearnableEnumCodeStyleOption<BlockUsageBehavior> ForEachStatements = BlockUsageBehavior.Always;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", GeneralGroupName, BlockUsageGroupName, "Use blocks in while statements", AllowEmptyPreview = true)]
        public LearnableEnumCodeStyleOption<BlockUsageBehavior> WhileStatements = BlockUsageBehavior.Always;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", GeneralGroupName, BlockUsageGroupName, "Use blocks in do statements", AllowEmptyPreview = true)]
        public LearnableEnumCodeStyleOption<BlockUsageBehavior> DoStatements = BlockUsageBehavior.Always;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", GeneralGroupName, BlockUsageGroupName, "Use blocks in using statements", AllowEmptyPreview = true)]
        public LearnableEnumCodeStyleOption<BlockUsageBehavior> UsingStatements = BlockUsageBehavior.Always;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", GeneralGroupName, BlockUsageGroupName, "Use blocks in fixed statements", AllowEmptyPreview = true)]
        public LearnableEnumCodeStyleOption<BlockUsageBehavior> FixedStatements = BlockUsageBehavior.Always;
    }
}
