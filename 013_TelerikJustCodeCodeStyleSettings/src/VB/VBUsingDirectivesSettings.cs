/*
 * Holds the VB import directive options: a learnable flag for placing System namespaces on top,
 * and two lists of namespace strings. All of them sit under the Using Directives group and are
 * serialized only when they do not hold their type's default.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Runtime.Serialization;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.Settings;
using Telerik.JustCode.Settings.Options;

namespace Telerik.JustCode.CodeStyleSettings.VB
{
    [DataContract(Namespace = "")]
    public class VBUsingDirectivesSettings : IStandardDiffMergeStrategy
    {
        public const string UsingDirectivesGroupName = "Using Directives";

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("VBCodeStyles", UsingDirectivesGroupName, "Put System.* namespaces on top", AllowEmptyPreview = true)]
        public LearnableBoolCodeStyleOption PutSystemNamespacesOnTop = true;        

        /// <summary>
        /// Starts as an empty list that is converted implicitly, so the default names no namespace.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("VBCodeStyles", UsingDirectivesGroupName, "Using directives that should always be imported", AllowEmptyPreview = true)]
        public UsingDirectivesToBeImportedCodeStyleOption NamespacesThatAlwaysShouldBeImported = new List<StringSettingsOption>();

        /// <summary>
        /// Plain strings go into a List&lt;StringSettingsOption&gt; initializer, which relies on an
        /// implicit conversion from string to StringSettingsOption. The default names System and
        /// System.Linq.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("VBCodeStyles", UsingDirectivesGroupName, "Using directives that should never be removed", AllowEmptyPreview = true)]
        public UsingDirectivesNotToBeRemovedCodeStyleOption NamespacesThatNeverShouldBeRemoved = new List<StringSettingsOption> { "System", "System.Linq" };
    }
}
