/*
 * Defines the VB naming conventions as one option per kind of symbol, plus an acronym option. Each
 * per-symbol option is seeded from a list of NamingPolicy entries that set a rule identifier
 * string and, for some, a prefix or suffix. GetAllNamingStyleOptions gathers most of these options
 * into one list of policy lists for callers that walk them in bulk. The fields share no state with
 * each other. Each carries UI metadata under the Naming Conventions group and is serialized only
 * when it does not hold its type's default.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Runtime.Serialization;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.Settings;
using Telerik.JustCode.Settings.Options;
using Telerik.JustCode.CommonLanguageModel;

namespace Telerik.JustCode.CodeStyleSettings.VB
{
    [DataContract(Namespace = "")]
    public class VBNamingConventionsSettings : IStandardDiffMergeStrategy
    {
        public const string NamingConventionsGroupName = "Naming Conventions";

        /// <summary>
        /// Builds a new outer list on every call, with twenty entries in a fixed order that runs
        /// from types first to constant variables last. It reads the fields at call time, so it
        /// reflects any value assigned to them since construction.
        /// </summary>
        public List<List<NamingPolicy>> GetAllNamingStyleOptions()
        {
            // Each field is a NamingRuleCodeStyleOption placed into a List<List<NamingPolicy>>.
            // This compiles only because that type converts to List<NamingPolicy>, either by
            // inheritance or through an implicit operator.
            return new List<List<NamingPolicy>> { 
                TypesNamingOption,
                NamespacesNamingOption,
                InterfacesNamingOption,
                ExceptionTypesNamingOption,
                AttributeTypesNamingOption,
                MethodsNamingOption,
                PropertiesNamingOption,
                EventsNamingOption,
                PrivateFieldsNamingOption,
                ProtectedFieldsNamingOption,
                PublicInternalFieldsNamingOption,
                ConstantFieldsNamingOption,
                PrivateNonReadonlyStaticFieldsNamingOption,
                NonPrivateNonReadonlyStaticFieldsNamingOption,
                PrivateReadonlyStaticFieldsNamingOption,
                NonPrivateReadonlyStaticFieldsNamingOption,
                EnumMembersNamingOption,
                MethodParametersNamingOption,
                VariablesNamingOption,
                ConstantVariablesNamingOption
            };
        }

        /// <summary>
        /// The option is built from a collection-initialized List&lt;NamingPolicy&gt; through a
        /// conversion. Its single entry uses the PascalCase rule identifier and is flagged primary,
        /// a pattern that most fields below repeat.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("VBCodeStyles", NamingConventionsGroupName, "Types", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption TypesNamingOption = new List<NamingPolicy> { 
            new NamingPolicy { RuleIdentifier = "PascalCase", IsPrimary = true } 
        };

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("VBCodeStyles", NamingConventionsGroupName, "Namespaces", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption NamespacesNamingOption = new List<NamingPolicy> { 
            new NamingPolicy { RuleIdentifier = "PascalCase", IsPrimary = true } 
        };

        /// <summary>
        /// Differs from the types default only by setting Prefix to "I" on the same primary
        /// PascalCase entry.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("VBCodeStyles", NamingConventionsGroupName, "Interfaces", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption InterfacesNamingOption = new List<NamingPolicy> { 
            new NamingPolicy { Prefix = "I", RuleIdentifier = "PascalCase", IsPrimary = true } 
        };

        /// <summary>
        /// Sets Suffix rather than Prefix. This entry and the attribute-types entry below are the
        /// only defaults in this class that use a suffix.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("VBCodeStyles", NamingConventionsGroupName, "Exception Types", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption ExceptionTypesNamingOption = new List<NamingPolicy> { 
            new NamingPolicy { RuleIdentifier = "PascalCase", Suffix = "Exception", IsPrimary = true }
        };

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("VBCodeStyles", NamingConventionsGroupName, "Attribute Types", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption AttributeTypesNamingOption = new List<NamingPolicy> { 
            new NamingPolicy { RuleIdentifier = "PascalCase", Suffix = "Attribute", IsPrimary = true } 
        };

        /// <summary>
        /// The only option seeded with two policies. PascalCase is marked primary, and the
        /// PascalCaseUnderscore entry is added without setting IsPrimary.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("VBCodeStyles", NamingConventionsGroupName, "Methods", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption MethodsNamingOption = new List<NamingPolicy> { 
            new NamingPolicy { RuleIdentifier = "PascalCase", IsPrimary = true }, 
            new NamingPolicy { RuleIdentifier = "PascalCaseUnderscore" } 
        };

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("VBCodeStyles", NamingConventionsGroupName, "Properties", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption PropertiesNamingOption = new List<NamingPolicy>
        { 
            new NamingPolicy { RuleIdentifier = "PascalCase", IsPrimary = true }
        };

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("VBCodeStyles", NamingConventionsGroupName, "Events", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption EventsNamingOption = new List<NamingPolicy>
        { 
            new NamingPolicy { RuleIdentifier = "PascalCase", IsPrimary = true } 
        };

        /// <summary>
        /// These kinds default to CamelCase: private and protected fields, both kinds of private
        /// static field, method parameters, anonymous method parameters and variables. Every other
        /// per-symbol option leads with PascalCase.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("VBCodeStyles", NamingConventionsGroupName, "Private Fields", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption PrivateFieldsNamingOption = new List<NamingPolicy> { 
            new NamingPolicy { RuleIdentifier = "CamelCase", IsPrimary = true } 
        };

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("VBCodeStyles", NamingConventionsGroupName, "Protected Fields", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption ProtectedFieldsNamingOption = new List<NamingPolicy> { 
            new NamingPolicy { RuleIdentifier = "CamelCase", IsPrimary = true } 
        };

        /// <summary>
        /// Public and internal fields share this one option, so the two accessibilities get a
        /// single default here.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("VBCodeStyles", NamingConventionsGroupName, "Public and Internal Fields", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption PublicInternalFieldsNamingOption = new List<NamingPolicy> { 
            new NamingPolicy { RuleIdentifier = "PascalCase", IsPrimary = true } 
        };

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("VBCodeStyles", NamingConventionsGroupName, "Constant Fields", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption ConstantFieldsNamingOption = new List<NamingPolicy> { 
            new NamingPolicy { RuleIdentifier = "PascalCase", IsPrimary = true } 
        };

        /// <summary>
        /// Static fields are split four ways, by private versus non-private and by ReadOnly versus
        /// not. The UI label here says only Private Static Fields, while the field name also
        /// carries NonReadonly.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("VBCodeStyles", NamingConventionsGroupName, "Private Static Fields", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption PrivateNonReadonlyStaticFieldsNamingOption = new List<NamingPolicy> { 
            new NamingPolicy { RuleIdentifier = "CamelCase", IsPrimary = true } 
        };

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("VBCodeStyles", NamingConventionsGroupName, "Non-Private Static Fields", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption NonPrivateNonReadonlyStaticFieldsNamingOption = new List<NamingPolicy> { 
            new NamingPolicy { RuleIdentifier = "PascalCase", IsPrimary = true } 
        };

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("VBCodeStyles", NamingConventionsGroupName, "Private ReadOnly Static Fields", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption PrivateReadonlyStaticFieldsNamingOption = new List<NamingPolicy> { 
            new NamingPolicy { RuleIdentifier = "CamelCase", IsPrimary = true } 
        };

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("VBCodeStyles", NamingConventionsGroupName, "Non-Private ReadOnly Static Fields", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption NonPrivateReadonlyStaticFieldsNamingOption = new List<NamingPolicy> { 
            new NamingPolicy { RuleIdentifier = "PascalCase", IsPrimary = true } 
        };

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("VBCodeStyles", NamingConventionsGroupName, "Enum Members", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption EnumMembersNamingOption = new List<NamingPolicy> { 
            new NamingPolicy { RuleIdentifier = "PascalCase", IsPrimary = true } 
        };

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("VBCodeStyles", NamingConventionsGroupName, "Method Parameters", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption MethodParametersNamingOption = new List<NamingPolicy> { 
            new NamingPolicy { RuleIdentifier = "CamelCase", IsPrimary = true } 
        };

        /// <summary>
        /// Has its own CamelCase default but is not among the entries of GetAllNamingStyleOptions,
        /// so only code that reads this field directly sees it.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("VBCodeStyles", NamingConventionsGroupName, "Anonymous Method Parameters", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption AnonymousMethodParametersNamingOption = new List<NamingPolicy> { 
            new NamingPolicy { RuleIdentifier = "CamelCase", IsPrimary = true } 
        };

        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("VBCodeStyles", NamingConventionsGroupName, "Variables", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption VariablesNamingOption = new List<NamingPolicy> { 
            new NamingPolicy { RuleIdentifier = "CamelCase", IsPrimary = true } 
        };

        /// <summary>
        /// Constant locals default to PascalCase, which matches constant fields rather than
        /// ordinary variables. This option is the last entry returned by GetAllNamingStyleOptions.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("VBCodeStyles", NamingConventionsGroupName, "Constant Variables", AllowEmptyPreview = true)]
        public NamingRuleCodeStyleOption ConstantVariablesNamingOption = new List<NamingPolicy> { 
            new NamingPolicy { RuleIdentifier = "PascalCase", IsPrimary = true } 
        };

        /// <summary>
        /// Unlike the naming options, this one is created with a parameterless constructor instead
        /// of a policy list. It is also not returned by GetAllNamingStyleOptions.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [CodeStyleOptionUIMetadata("VBCodeStyles", NamingConventionsGroupName, "Allowed Acronyms", AllowEmptyPreview = true)]
        public AllowedAcronymsCodeStyleOption AllowedAcronyms = new AllowedAcronymsCodeStyleOption();
    }
}
