/*
 * A per-language boolean hint option built on BoolSettingsOption, with the language choosing the
 * code analysis hints settings page. Two options are equal when both value and language match. The
 * hash uses only the language, which stays consistent with equality because equal options always
 * share a language.
 */
using System;
using Telerik.JustCode.Settings;
using Telerik.JustCode.Settings.Options;
using Telerik.JustCode.Settings.UI;
using Telerik.JustCode.Settings.Utils;


namespace Telerik.JustCode.CommonSettings
{
    public class HintBoolOption : BoolSettingsOption, ISubOption, IStandardDiffMergeStrategy, IEquatable<HintBoolOption>
    {
        #region ISubOption
        public string UIPageKey
        {
            get
            {
                return PageKeys.GetCodeMarkerPageKey("CodeAnalysisHintsSettings", this.Language);
            }
        }

        public string Language
        {
            get; set;
        }
        #endregion

        public HintBoolOption()
        {
        }

        public HintBoolOption(string language, bool boolOption)
        {
            this.Value = boolOption;
            this.Language = language;
        }

        #region override System.Object
        public override int GetHashCode()
        {
            int hash = 17;

            // Value is left out, so options for the same language collide in hash tables while
            // still comparing unequal when their values differ.
            hash = hash * 23 + (this.Language != null ? this.Language.GetHashCode() : 0);

            return hash;
        }
        #endregion

        #region IEquatable Members
        public bool Equals(HintBoolOption value)
        {
            if (ReferenceEquals(null, value))
            {
                return false;
            }
            if (ReferenceEquals(this, value))
            {
                return true;
            }

            // string.Compare here is culture-sensitive and case-sensitive, and two null languages
            // compare as 0. There is no exact type check, so a subclass instance can compare
            // equal.
            return this.Value == value.Value && string.Compare(this.Language, value.Language) == 0;
        }

        public override bool Equals(object obj)
        {
            var other = obj as HintBoolOption;
            if (other == null)
            {
                return false;
            }

            return this.Equals(other);
        }

        #endregion
    }
}
