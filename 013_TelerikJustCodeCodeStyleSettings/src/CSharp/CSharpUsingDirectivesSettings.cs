/*
 * Holds the C# using-directive preferences: whether System.* namespaces go first, a list of
 * namespaces to always import, and a list never to remove, which starts with System and
 * System.Linq.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.Settings;
using Telerik.JustCode.Settings.Options;

namespace Telerik.JustCode.CodeStyleSettings.CSharp
{
    [DataContract(Namespace = "")]
    public class CSharpUsingDirectivesSettings : IStandardDiffMergeStrategy
    {
        public const string UsingDirectivesGroupName = "Using Directives";

        /// <summary>
        /// Initialized from a plain bool through an implicit conversion on the option type.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", UsingDirectivesGroupName, "Put System.* namespaces on top", AllowEmptyPreview = true)]
        public LearnableBoolCodeStyleOption PutSystemNamespacesOnTop = true;

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", UsingDirectivesGroupName, "Using directives that should always be imported", AllowEmptyPreview = true)]
        public UsingDirectivesToBeImportedCodeStyleOption NamespacesThatAlwaysShouldBeImported = new List<StringSettingsOption>();

        /// <summary>
        /// Each string in the initializer is passed to List&lt;StringSettingsOption&gt;.Add, so the
        /// initializer relies on an implicit conversion from string to StringSettingsOption.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", UsingDirectivesGroupName, "Using directives that should never be removed", AllowEmptyPreview = true)]
        public UsingDirectivesNotToBeRemovedCodeStyleOption NamespacesThatNeverShouldBeRemoved = new List<StringSettingsOption>
        {
            "System",
            "System.Linq",
        };
    }
}
