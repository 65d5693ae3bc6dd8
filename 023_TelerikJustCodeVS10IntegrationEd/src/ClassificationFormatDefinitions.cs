/*
 * Registers seven identifier classification types with the editor through MEF exports, and pairs
 * each one with an exported format that sets only a foreground colour. A type field and its format
 * class are linked only by a shared name string from ClassificationFormatDefinitionNames. The
 * type's Name attribute and the format's ClassificationType and Name attributes must all carry
 * that same constant. The editor builds both from the export metadata, so nothing here is called
 * directly. IdentifierFormatDefinition applies the display name and colour that each sealed format
 * passes to it.
 */
using System.ComponentModel.Composition;
using System.Windows.Media;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;

namespace Telerik.JustCode.VS10Integration.Editor.Tagging.ClassificationFormatDefinitions
{
    /// <summary>
    /// The editor classification types of the identifier colouring, one per name, and a format
    /// (a plain foreground colour) for each, shown in the IDE's font and colour settings.
    /// </summary>
    internal static class ClassificationTypeDefinitions
    {
        /// <summary>
        /// The field stays null because the editor reads only the Export and Name metadata to
        /// create the classification type, so the value is never used.
        /// </summary>
        [Export]
        [Name(ClassificationFormatDefinitionNames.ConstantIdentifierClassificationFormatDefinition)]
        internal static ClassificationTypeDefinition ConstantIdentifier = null;

        /// <summary>
        /// Classifications that use this name get EventIdentifierFormat's colour, because both
        /// carry the same constant.
        /// </summary>
        [Export]
        [Name(ClassificationFormatDefinitionNames.EventIdentifierClassificationFormatDefinition)]
        internal static ClassificationTypeDefinition EventIdentifier = null;

        [Export]
        [Name(ClassificationFormatDefinitionNames.ExtensionMethodIdentifierClassificationFormatDefinition)]
        internal static ClassificationTypeDefinition ExtensionMethodIdentifier = null;

        [Export]
        [Name(ClassificationFormatDefinitionNames.FieldIdentifierClassificationFormatDefinition)]
        internal static ClassificationTypeDefinition FieldIdentifier = null;

        [Export]
        [Name(ClassificationFormatDefinitionNames.LocalVariableIdentifierClassificationFormatDefinition)]
        internal static ClassificationTypeDefinition LocalVariableIdentifier = null;

        [Export]
        [Name(ClassificationFormatDefinitionNames.MethodIdentifierClassificationFormatDefinition)]
        internal static ClassificationTypeDefinition MethodIdentifier = null;

        [Export]
        [Name(ClassificationFormatDefinitionNames.ParameterIdentifierClassificationFormatDefinition)]
        internal static ClassificationTypeDefinition ParameterIdentifier = null;
    }

    /// <summary>
    /// Shared base so that each format sets only a name and a colour. Every other
    /// ClassificationFormatDefinition property keeps its default, so background, weight and font
    /// are not overridden for these spans.
    /// </summary>
    internal abstract class IdentifierFormatDefinition : ClassificationFormatDefinition
    {
        protected IdentifierFormatDefinition(string name, Color foreground)
        {
            // The display name is the same constant as the classification name, so the settings
            // list shows that string as it is.
            this.DisplayName = name;
            // Only the foreground is set, and it is just the starting value that a user's change
            // in the settings replaces.
            this.ForegroundColor = foreground;
        }
    }

    /// <summary>
    /// Exported as EditorFormatDefinition rather than as its own type, because that is the contract
    /// the editor's format map imports.
    /// </summary>
    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = ClassificationFormatDefinitionNames.ConstantIdentifierClassificationFormatDefinition)]
    [Name(ClassificationFormatDefinitionNames.ConstantIdentifierClassificationFormatDefinition)]
    [UserVisible(true)]
    internal sealed class ConstantIdentifierFormat : IdentifierFormatDefinition
    {
        /// <summary>
        /// Each format passes its own name constant and a fixed default colour to the base.
        /// Changing the constant here without also changing the matching type's Name breaks the
        /// pairing.
        /// </summary>
        public ConstantIdentifierFormat()
            : base(ClassificationFormatDefinitionNames.ConstantIdentifierClassificationFormatDefinition, Colors.DarkMagenta)
        {
        }
    }

    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = ClassificationFormatDefinitionNames.EventIdentifierClassificationFormatDefinition)]
    [Name(ClassificationFormatDefinitionNames.EventIdentifierClassificationFormatDefinition)]
    [UserVisible(true)]
    internal sealed class EventIdentifierFormat : IdentifierFormatDefinition
    {
        public EventIdentifierFormat()
            : base(ClassificationFormatDefinitionNames.EventIdentifierClassificationFormatDefinition, Colors.DarkOrange)
        {
        }
    }

    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = ClassificationFormatDefinitionNames.ExtensionMethodIdentifierClassificationFormatDefinition)]
    [Name(ClassificationFormatDefinitionNames.ExtensionMethodIdentifierClassificationFormatDefinition)]
    [UserVisible(true)]
    internal sealed class ExtensionMethodIdentifierFormat : IdentifierFormatDefinition
    {
        public ExtensionMethodIdentifierFormat()
            : base(ClassificationFormatDefinitionNames.ExtensionMethodIdentifierClassificationFormatDefinition, Colors.DarkCyan)
        {
        }
    }

    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = ClassificationFormatDefinitionNames.FieldIdentifierClassificationFormatDefinition)]
    [Name(ClassificationFormatDefinitionNames.FieldIdentifierClassificationFormatDefinition)]
    [UserVisible(true)]
    internal sealed class FieldIdentifierFormat : IdentifierFormatDefinition
    {
        public FieldIdentifierFormat()
            : base(ClassificationFormatDefinitionNames.FieldIdentifierClassificationFormatDefinition, Colors.Purple)
        {
        }
    }

    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = ClassificationFormatDefinitionNames.LocalVariableIdentifierClassificationFormatDefinition)]
    [Name(ClassificationFormatDefinitionNames.LocalVariableIdentifierClassificationFormatDefinition)]
    [UserVisible(true)]
    internal sealed class LocalVariableIdentifierFormat : IdentifierFormatDefinition
    {
        public LocalVariableIdentifierFormat()
            : base(ClassificationFormatDefinitionNames.LocalVariableIdentifierClassificationFormatDefinition, Colors.Navy)
        {
        }
    }

    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = ClassificationFormatDefinitionNames.MethodIdentifierClassificationFormatDefinition)]
    [Name(ClassificationFormatDefinitionNames.MethodIdentifierClassificationFormatDefinition)]
    [UserVisible(true)]
    internal sealed class MethodIdentifierFormat : IdentifierFormatDefinition
    {
        /// <summary>
        /// The colours are fixed Colors values; no theme is consulted here, so every theme starts
        /// from the same defaults.
        /// </summary>
        public MethodIdentifierFormat()
            : base(ClassificationFormatDefinitionNames.MethodIdentifierClassificationFormatDefinition, Colors.Brown)
        {
        }
    }

    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = ClassificationFormatDefinitionNames.ParameterIdentifierClassificationFormatDefinition)]
    [Name(ClassificationFormatDefinitionNames.ParameterIdentifierClassificationFormatDefinition)]
    [UserVisible(true)]
    internal sealed class ParameterIdentifierFormat : IdentifierFormatDefinition
    {
        /// <summary>
        /// This is the last of the seven formats. A new identifier kind needs a new field in
        /// ClassificationTypeDefinitions and a format class like this one, both under the same
        /// name.
        /// </summary>
        public ParameterIdentifierFormat()
            : base(ClassificationFormatDefinitionNames.ParameterIdentifierClassificationFormatDefinition, Colors.SteelBlue)
        {
        }
    }
}
