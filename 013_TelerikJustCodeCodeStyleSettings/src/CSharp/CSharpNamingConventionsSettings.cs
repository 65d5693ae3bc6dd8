/*
 * Defines the C# naming-convention defaults: one naming-rule option per kind of symbol, each built
 * from a list of NamingPolicy entries, plus an allowed-acronyms option. GetAllNamingStyleOptions
 * gathers most of the rule options into one list in a fixed order, so a caller can walk them
 * without naming each field. Each field is serialized through its data-contract attributes and
 * described by CodeStyleOptionUIMetadata, whose arguments give the category key, the shared group
 * name and the label for that symbol kind.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.Settings;

namespace Telerik.JustCode.CodeStyleSettings.CSharp
{
    /// <summary>
    /// Serialized with an empty contract namespace, like the other settings classes in this
    /// document.
    /// </summary>
    [DataContract(Namespace = "")]
    public class CSharpNamingConventionsSettings : IStandardDiffMergeStrategy
    {
        /// <summary>
        /// A public const is copied into each assembly that uses it when that assembly is compiled,
        /// so changing this text requires rebuilding those assemblies to keep group names
        /// consistent.
        /// </summary>
        public const string NamingConventionsGroupName = "Naming Conventions";

        /// <summary>
        /// Builds a new outer list on each call and reads the fields as they are at that moment.
        /// Each entry is a NamingRuleCodeStyleOption field converted to List&lt;NamingPolicy&gt;,
        /// the reverse of the conversion the field initializers use, so both directions must exist
        /// on the option type.
        /// </summary>
        public List<List<NamingPolicy>> GetAllNamingStyleOptions()
        {
            // Twenty entries in field declaration order. A rule field added to the class is
            // returned here only if it is also added to this initializer.
            return new List<List<NamingPolicy>>
                {
                    this.TypesNamingOption,
                    this.NamespacesNamingOption,
                    this.InterfacesNamingOption,
                    this.ExceptionTypesNamingOption,
                    this.AttributeTypesNamingOption,
                    this.MethodsNamingOption,
                    this.PropertiesNamingOption,
                    this.EventsNamingOption,
                    this.PrivateFieldsNamingOption,
                    this.ProtectedFieldsNamingOption,
                    this.PublicInternalFieldsNamingOption,
                    this.ConstantFieldsNamingOption,
                    this.PrivateNonReadonlyStaticFieldsNamingOption,
                    this.NonPrivateNonReadonlyStaticFieldsNamingOption,
                    this.PrivateReadonlyStaticFieldsNamingOption,
                    this.NonPrivateReadonlyStaticFieldsNamingOption,
                    this.EnumMembersNamingOption,
                    this.MethodParametersNamingOption,
                    this.VariablesNamingOption,
                    this.ConstantVariablesNamingOption
                };
        }

        /// <summary>
        /// Each rule option is initialized from a List&lt;NamingPolicy&gt; through an implicit
        /// conversion. A policy names a RuleIdentifier and may add a Prefix or Suffix; IsPrimary =
        /// true marks the first policy, which here is the only one.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", NamingConventionsGroupName, "Types", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption TypesNamingOption = new List<NamingPolicy>
        {
            new NamingPolicy
            {
                RuleIdentifier = "PascalCase",
                IsPrimary = true
            }
        };

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", NamingConventionsGroupName, "Namespaces", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption NamespacesNamingOption = new List<NamingPolicy>
        {
            new NamingPolicy
            {
                RuleIdentifier = "PascalCase",
                IsPrimary = true
            }
        };

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", NamingConventionsGroupName, "Interfaces", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption InterfacesNamingOption = new List<NamingPolicy>
        {
            new NamingPolicy
            {
                // Interfaces add Prefix "I" to the PascalCase rule, the only default in this class
                // that sets a prefix.
                Prefix = "I",
                RuleIdentifier = "PascalCase",
                IsPrimary = true
            }
        };

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", NamingConventionsGroupName, "Exception Types", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption ExceptionTypesNamingOption = new List<NamingPolicy>
        {
            new NamingPolicy
            {
                // Exception types and, below, attribute types keep PascalCase and add a Suffix,
                // "Exception" and "Attribute" respectively; these are the only two defaults that
                // set a suffix.
                RuleIdentifier = "PascalCase",
                Suffix = "Exception",
                IsPrimary = true
            }
        };

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", NamingConventionsGroupName, "Attribute Types", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption AttributeTypesNamingOption = new List<NamingPolicy>
        {
            new NamingPolicy
            {
                RuleIdentifier = "PascalCase",
                Suffix = "Attribute",
                IsPrimary = true
            }
        };

        /// <summary>
        /// Methods are the only kind with two default policies. Only the first sets IsPrimary; the
        /// PascalCaseUnderscore policy leaves IsPrimary at whatever value a new NamingPolicy starts
        /// with.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", NamingConventionsGroupName, "Methods", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption MethodsNamingOption = new List<NamingPolicy>
        {
            new NamingPolicy
            {
                RuleIdentifier = "PascalCase",
                IsPrimary = true
            },
            new NamingPolicy
            {
                RuleIdentifier = "PascalCaseUnderscore"
            }
        };

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", NamingConventionsGroupName, "Properties", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption PropertiesNamingOption = new List<NamingPolicy>
        {
            new NamingPolicy
            {
                RuleIdentifier = "PascalCase",
                IsPrimary = true
            }
        };

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", NamingConventionsGroupName, "Events", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption EventsNamingOption = new List<NamingPolicy>
        {
            new NamingPolicy
            {
                RuleIdentifier = "PascalCase",
                IsPrimary = true
            }
        };

        /// <summary>
        /// Instance-field defaults split by visibility: private and protected fields use CamelCase,
        /// while public and internal fields below use PascalCase.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", NamingConventionsGroupName, "Private Fields", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption PrivateFieldsNamingOption = new List<NamingPolicy>
        {
            new NamingPolicy
            {
                RuleIdentifier = "CamelCase",
                IsPrimary = true
            }
        };

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", NamingConventionsGroupName, "Protected Fields", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption ProtectedFieldsNamingOption = new List<NamingPolicy>
        {
            new NamingPolicy
            {
                RuleIdentifier = "CamelCase",
                IsPrimary = true
            }
        };

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", NamingConventionsGroupName, "Public and Internal Fields", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption PublicInternalFieldsNamingOption = new List<NamingPolicy>
        {
            new NamingPolicy
            {
                RuleIdentifier = "PascalCase",
                IsPrimary = true
            }
        };

        /// <summary>
        /// A single option covers constant fields, and unlike the field options above its label
        /// draws no visibility line.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", NamingConventionsGroupName, "Constant Fields", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption ConstantFieldsNamingOption = new List<NamingPolicy>
        {
            new NamingPolicy
            {
                RuleIdentifier = "PascalCase",
                IsPrimary = true
            }
        };

        /// <summary>
        /// The four static-field options cross private against non-private with readonly against
        /// not. The labels of the non-readonly pair omit the word ReadOnly, so only the field name
        /// shows which of each pair is meant. Private ones default to CamelCase, non-private ones
        /// to PascalCase.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", NamingConventionsGroupName, "Private Static Fields", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption PrivateNonReadonlyStaticFieldsNamingOption = new List<NamingPolicy>
        {
            new NamingPolicy
            {
                RuleIdentifier = "CamelCase",
                IsPrimary = true
            }
        };

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", NamingConventionsGroupName, "Non-Private Static Fields", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption NonPrivateNonReadonlyStaticFieldsNamingOption = new List<NamingPolicy>
        {
            new NamingPolicy
            {
                RuleIdentifier = "PascalCase",
                IsPrimary = true
            }
        };

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", NamingConventionsGroupName, "Private ReadOnly Static Fields", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption PrivateReadonlyStaticFieldsNamingOption = new List<NamingPolicy>
        {
            new NamingPolicy
            {
                RuleIdentifier = "CamelCase",
                IsPrimary = true
            }
        };

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", NamingConventionsGroupName, "Non-Private ReadOnly Static Fields", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption NonPrivateReadonlyStaticFieldsNamingOption = new List<NamingPolicy>
        {
            new NamingPolicy
            {
                RuleIdentifier = "PascalCase",
                IsPrimary = true
            }
        };

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", NamingConventionsGroupName, "Enum Members", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption EnumMembersNamingOption = new List<NamingPolicy>
        {
            new NamingPolicy
            {
                RuleIdentifier = "PascalCase",
                IsPrimary = true
            }
        };

        /// <summary>
        /// Parameters and local variables default to CamelCase, while constant variables further
        /// down use PascalCase like constant fields.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", NamingConventionsGroupName, "Method Parameters", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption MethodParametersNamingOption = new List<NamingPolicy>
        {
            new NamingPolicy
            {
                RuleIdentifier = "CamelCase",
                IsPrimary = true
            }
        };

        /// <summary>
        /// Has its own label and CamelCase default and is serialized like the others, but
        /// GetAllNamingStyleOptions does not return it.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", NamingConventionsGroupName, "Anonymous Method Parameters", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption AnonymousMethodParametersNamingOption = new List<NamingPolicy>
        {
            new NamingPolicy
            {
                RuleIdentifier = "CamelCase",
                IsPrimary = true
            }
        };

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", NamingConventionsGroupName, "Variables", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption VariablesNamingOption = new List<NamingPolicy>
        {
            new NamingPolicy
            {
                RuleIdentifier = "CamelCase",
                IsPrimary = true
            }
        };

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", NamingConventionsGroupName, "Constant Variables", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption ConstantVariablesNamingOption = new List<NamingPolicy>
        {
            new NamingPolicy
            {
                RuleIdentifier = "PascalCase",
                IsPrimary = true
            }
        };

        /// <summary>
        /// A different option type from the naming rules: it is created with its parameterless
        /// constructor rather than converted from a policy list, and it is not part of
        /// GetAllNamingStyleOptions.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("C#CodeStyles", NamingConventionsGroupName, "Allowed Acronyms", AllowEmptyPreview = true)]
        public AllowedAcronymsCodeStyleOption AllowedAcronyms = new AllowedAcronymsCodeStyleOption();
    }
}
