/*
 * Wraps a list of naming policies as a settings option. Its data contract stores the list under
 * the name Policies, and implicit conversions go both ways between the list and the option.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.Settings.Options;

namespace Telerik.JustCode.CodeStyleSettings.General
{
    /// <summary>The naming rules of one kind of declaration; one of them is the primary rule.</summary>
    [DataContract(Namespace = "")]
    public class NamingRuleCodeStyleOption : ISettingsOption<List<NamingPolicy>>
    {
        public NamingRuleCodeStyleOption()
            : this(new List<NamingPolicy>())
        {
        }

        public NamingRuleCodeStyleOption(List<NamingPolicy> policies)
        {
            this.Value = policies;
        }

        [DataMember(Name = "Policies")]
        public List<NamingPolicy> Value { get; set; }

        object ISettingsOption.Value
        {
            get { return this.Value; }
        }

        public bool IsModified { get; set; }

        public static implicit operator NamingRuleCodeStyleOption(List<NamingPolicy> policies)
        {
            return new NamingRuleCodeStyleOption(policies);
        }

        /// <summary>
        /// Returns the same list instance, so changes made through the list change the option's
        /// Value. A null option throws NullReferenceException.
        /// </summary>
        public static implicit operator List<NamingPolicy>(NamingRuleCodeStyleOption option)
        {
            return option.Value;
        }
    }
}
