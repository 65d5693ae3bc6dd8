/*
 * Stores one warning display setting for one language: a WarningDisplayOption value, the language
 * string, and an IsModified flag. UIPageKey passes the language to PageKeys to choose the code
 * analysis warnings page, so each language's option lands on its own page. Equality and hashing
 * both use Value and Language and leave IsModified out. As a result, two options that differ only
 * in whether they were modified compare equal and hash the same. DeepClone copies every field as
 * it stands.
 */
using Telerik.JustCode.Settings;
using Telerik.JustCode.Settings.Options;
using Telerik.JustCode.Settings.UI;
using Telerik.JustCode.Settings.Utils;

namespace Telerik.JustCode.CommonSettings
{
    public class DisplayOption : ISubOption<WarningDisplayOption>, IStandardDiffMergeStrategy, IDeepCloneable
    {
        public DisplayOption()
        {
        }

        public DisplayOption(string language, WarningDisplayOption warningDisplayOption)
        {
            this.Value = warningDisplayOption;
            this.Language = language;
        }

        #region ISettingsOption<WarningDisplayOption> Members
        #region ISettingsOption Members

        public WarningDisplayOption Value { get; set; }

        public string Language { get; set; }

        public bool IsModified { get; set; }

        /// <summary>
        /// Non-generic access for callers that only know ISettingsOption; it hands back the same
        /// Value as an object.
        /// </summary>
        object ISettingsOption.Value
        {
            get
            {
                return this.Value;
            }
        }

        #endregion

        #endregion

        #region IDeepClonable Members

        /// <summary>
        /// MemberwiseClone copies Value, Language and IsModified field by field, so the clone also
        /// starts with the source's IsModified state.
        /// </summary>
        public object DeepClone()
        {
            return this.MemberwiseClone();
        }

        #endregion

        #region ISubOption Members
        public string UIPageKey
        {
            get
            {
                return PageKeys.GetCodeMarkerPageKey("CodeAnalysisWarningsSettings", this.Language);
            }
        }
        #endregion

        #region override System.Object
        public override int GetHashCode()
        {
            int hash = 17;

            hash = hash * 23 + this.Value.GetHashCode();
            // A null Language adds 0. For example, a null-language option hashes to (17 * 23) +
            // Value's hash.
            hash = hash * 23 + (this.Language != null ? this.Language.GetHashCode() : 0);

            return hash;
        }
        #endregion

        #region IEquatable Members
        public bool Equals(ISettingsOption<WarningDisplayOption> value)
        {
            if (ReferenceEquals(null, value))
            {
                return false;
            }
            if (ReferenceEquals(this, value))
            {
                return true;
            }
            // The exact type check makes a subclass instance unequal even with matching fields,
            // and it is what makes the cast to DisplayOption below succeed.
            if (this.GetType() != value.GetType())
            {
                return false;
            }

            return this.Value.Equals(value.Value) &&
                   string.Equals(this.Language, ((DisplayOption)value).Language);
        }

        public override bool Equals(object obj)
        {
            // Any non-DisplayOption, including null, fails the cast and compares unequal.
            var other = obj as DisplayOption;
            if (other == null)
            {
                return false;
            }

            return this.Equals(other);
        }
        #endregion
    }
}
