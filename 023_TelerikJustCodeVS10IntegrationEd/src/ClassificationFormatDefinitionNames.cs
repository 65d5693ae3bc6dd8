/*
 * Holds, as compile-time string constants, the names of a set of classification format
 * definitions, so code that registers or looks up a definition can share one spelling instead of
 * repeating literals.
 */
namespace Telerik.JustCode.VS10Integration.Editor.Tagging.ClassificationFormatDefinitions
{
    #region using


    #endregion

    /// <summary>
    /// A collection of string constants that are the ClassificationType names.
    /// </summary>
    public static class ClassificationFormatDefinitionNames
    {
        #region Fields
    
        /// <summary>
        /// Each value is const, so it is copied into any referencing assembly at build time;
        /// changing one means rebuilding those assemblies too.
        /// </summary>
        public const string ConstantIdentifierClassificationFormatDefinition =  "JustCode Constant Identifier";
        public const string DeadCodeClassificationFormatDefinition = "JustCode Dead Code";
        public const string EventIdentifierClassificationFormatDefinition = "JustCode Event Identifier";
        public const string ExtensionMethodIdentifierClassificationFormatDefinition = "JustCode Extension Method Identifier";
        public const string FieldIdentifierClassificationFormatDefinition = "JustCode Field Identifier";
        public const string LocalVariableIdentifierClassificationFormatDefinition = "JustCode Local Variable Identifier";
        public const string MethodIdentifierClassificationFormatDefinition = "JustCode Method Identifier";	
	    public const string ParameterIdentifierClassificationFormatDefinition = "JustCode Parameter Identifier";
 
        #endregion
    }
}
