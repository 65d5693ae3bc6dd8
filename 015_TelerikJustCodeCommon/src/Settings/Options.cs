/*
 * Settings options that keep their value in a form the data-contract serializer can write, plus
 * the interfaces the settings UI uses to read them. Scalar options derive from
 * StringBasedSettingsOption, which stores only text and converts it back to the value on every
 * read; the derived classes choose the conversion and add implicit casts, so a field can be set
 * from a plain bool, int, double or string. List options hold a list of StringSettingsOption under
 * the member name "Items". Sequence is a plain ordered name list that the Collections file extends
 * with fixed default orders.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using Telerik.JustCode.Settings.Collections;

namespace Telerik.JustCode.Settings.Options
{
    /// <summary>
    /// Lets callers read any option's value as an object without knowing its type parameter.
    /// </summary>
    public interface ISettingsOption
    {
        object Value { get; }
    }

    public interface ISettingsOption<T> : ISettingsOption
    {
        /// <summary>
        /// Hides the non-generic Value with a typed, settable one; implementations expose the
        /// object form through an explicit interface member.
        /// </summary>
        new T Value { get; set; }

        /// <summary>
        /// Not a data member in the classes below, so it is not written with the option.
        /// </summary>
        bool IsModified { get; set; }
    }

    /// <summary>An option shown on a page of its own, named by <see cref="UIPageKey"/>.</summary>
    public interface ISubOption
    {
        string UIPageKey { get; }
    }

    public interface ISubOption<T> : ISubOption, ISettingsOption<T>
    {
    }

    /// <summary>An option holding sub options; lists those that differ from another one.</summary>
    public interface ISubOptionsCollection
    {
        IList<OptionUIInfo> DiffWith(ISubOptionsCollection other);
    }

    public static class PageKeys
    {
        /// <summary>The page of a language's code markers, for example "CodeAnalysisHintsSettings.C#".</summary>
        public static string GetCodeMarkerPageKey(string page, string language)
        {
            // Null or empty language gives the page key unchanged; for example ("Page", "VB")
            // gives "Page.VB".
            return string.IsNullOrEmpty(language) ? page : page + "." + language;
        }
    }

    /// <summary>
    /// An option whose value is stored as text, so it serializes the same way whatever its type.
    /// </summary>
    [DataContract(Namespace = "")]
    public abstract class StringBasedSettingsOption<T> : ISettingsOption<T>
    {
        /// <summary>
        /// EmitDefaultValue = false drops the member when the text is null, and a missing member
        /// reads back as default(T).
        /// </summary>
        [DataMember(Name = "Value", EmitDefaultValue = false)]
        private string stringValue;

        public T Value
        {
            // Parses the stored text on each read; null text gives default(T): false, 0, 0.0 or
            // null.
            get { return this.stringValue == null ? default(T) : this.GetValueForString(this.stringValue); }
            // Only the text is kept, so a value that cannot be turned back by GetValueForString
            // will not read back as it was set.
            set { this.stringValue = this.GetStringForValue(value); }
        }

        /// <summary>
        /// Boxes the typed value; it is converted from the stored text first.
        /// </summary>
        object ISettingsOption.Value
        {
            get { return this.Value; }
        }

        public bool IsModified { get; set; }

        protected virtual string GetStringForValue(T value)
        {
            // The invariant culture keeps the text independent of the user's locale; for example
            // 1234 becomes "1234" with no group separator, and true becomes "True".
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        protected virtual T GetValueForString(string stringRep)
        {
            // ChangeType reads the text in the invariant culture, so "True" gives true and "1234"
            // gives 1234.
            return (T)Convert.ChangeType(stringRep, typeof(T), CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            // The raw stored text, which is null when no value was set.
            return this.stringValue;
        }
    }

    [DataContract(Namespace = "")]
    public class BoolSettingsOption : StringBasedSettingsOption<bool>
    {
        public BoolSettingsOption()
        {
        }

        public BoolSettingsOption(bool value)
        {
            // Goes through the Value setter, so the value is stored as its text.
            this.Value = value;
        }

        public static implicit operator BoolSettingsOption(bool value)
        {
            return new BoolSettingsOption(value);
        }

        /// <summary>
        /// Reads Value, so the option must not be null.
        /// </summary>
        public static implicit operator bool(BoolSettingsOption option)
        {
            return option.Value;
        }
    }

    [DataContract(Namespace = "")]
    public class IntSettingsOption : StringBasedSettingsOption<int>
    {
        public IntSettingsOption()
        {
        }

        public IntSettingsOption(int value)
        {
            this.Value = value;
        }

        public static implicit operator IntSettingsOption(int value)
        {
            return new IntSettingsOption(value);
        }

        /// <summary>
        /// Reads Value, so the option must not be null.
        /// </summary>
        public static implicit operator int(IntSettingsOption option)
        {
            return option.Value;
        }
    }

    [DataContract(Namespace = "")]
    public class DoubleSettingsOption : StringBasedSettingsOption<double>
    {
        public DoubleSettingsOption()
        {
        }

        public DoubleSettingsOption(double value)
        {
            this.Value = value;
        }

        /// <summary>
        /// The "R" format writes enough digits for the parsed text to give the same double back;
        /// for example 0.1 is written as "0.1" and reads back as exactly the same double.
        /// </summary>
        protected override string GetStringForValue(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        public static implicit operator DoubleSettingsOption(double value)
        {
            return new DoubleSettingsOption(value);
        }

        public static implicit operator double(DoubleSettingsOption option)
        {
            return option.Value;
        }
    }

    [DataContract(Namespace = "")]
    public class StringSettingsOption : StringBasedSettingsOption<string>
    {
        public StringSettingsOption()
        {
        }

        public StringSettingsOption(string value)
        {
            this.Value = value;
        }

        /// <summary>
        /// The text is the value itself, so a null string is stored as null and reads back as null
        /// through the base getter.
        /// </summary>
        protected override string GetStringForValue(string value)
        {
            return value;
        }

        /// <summary>
        /// Skips ChangeType, which would otherwise be asked to convert string to string.
        /// </summary>
        protected override string GetValueForString(string stringRep)
        {
            return stringRep;
        }

        public static implicit operator StringSettingsOption(string value)
        {
            return new StringSettingsOption(value);
        }

        public static implicit operator string(StringSettingsOption option)
        {
            return option.Value;
        }
    }

    /// <summary>An ordered list of names, such as the order of member groups.</summary>
    public class Sequence
    {
        /// <summary>
        /// Protected so derived sequences can change the order; the public view is read-only
        /// through Items.
        /// </summary>
        protected List<string> items;

        public Sequence()
        {
            this.items = new List<string>();
        }

        public Sequence(IEnumerable<string> items)
        {
            // Copies the given names, so later changes to the source do not reach the sequence.
            this.items = new List<string>(items);
        }

        public IEnumerable<string> Items
        {
            get { return this.items; }
        }
    }

    /// <summary>A list option of names, held as string options.</summary>
    [DataContract(Namespace = "")]
    public abstract class StringListCodeStyleOption : ISettingsOption<List<StringSettingsOption>>
    {
        protected StringListCodeStyleOption()
            : this(new List<StringSettingsOption>())
        {
        }

        protected StringListCodeStyleOption(IEnumerable<StringSettingsOption> items)
        {
            // Copies the given items into a new list, so the caller's list is not shared.
            this.Value = new List<StringSettingsOption>(items);
        }

        /// <summary>
        /// Serialized under the name "Items" rather than "Value".
        /// </summary>
        [DataMember(Name = "Items")]
        public List<StringSettingsOption> Value { get; set; }

        object ISettingsOption.Value
        {
            get { return this.Value; }
        }

        /// <summary>
        /// Not marked as a data member, so it is not serialized.
        /// </summary>
        public bool IsModified { get; set; }
    }

    [DataContract(Namespace = "")]
    public class UsingDirectivesToBeImportedCodeStyleOption : StringListCodeStyleOption
    {
        public UsingDirectivesToBeImportedCodeStyleOption()
        {
        }

        public UsingDirectivesToBeImportedCodeStyleOption(IEnumerable<StringSettingsOption> items)
            : base(items)
        {
        }

        /// <summary>
        /// Builds a new option through the copying constructor, so the option gets its own list;
        /// later additions to the source list do not reach it.
        /// </summary>
        public static implicit operator UsingDirectivesToBeImportedCodeStyleOption(List<StringSettingsOption> items)
        {
            return new UsingDirectivesToBeImportedCodeStyleOption(items);
        }
    }

    [DataContract(Namespace = "")]
    public class UsingDirectivesNotToBeRemovedCodeStyleOption : StringListCodeStyleOption
    {
        public UsingDirectivesNotToBeRemovedCodeStyleOption()
        {
        }

        public UsingDirectivesNotToBeRemovedCodeStyleOption(IEnumerable<StringSettingsOption> items)
            : base(items)
        {
        }

        /// <summary>
        /// Same copying conversion as the other list options: the option gets its own list.
        /// </summary>
        public static implicit operator UsingDirectivesNotToBeRemovedCodeStyleOption(List<StringSettingsOption> items)
        {
            return new UsingDirectivesNotToBeRemovedCodeStyleOption(items);
        }
    }

    [DataContract(Namespace = "")]
    public class XmlElementsExclusionsCodeStyleOption : StringListCodeStyleOption
    {
        public XmlElementsExclusionsCodeStyleOption()
        {
        }

        public XmlElementsExclusionsCodeStyleOption(IEnumerable<StringSettingsOption> items)
            : base(items)
        {
        }

        /// <summary>
        /// Same copying conversion as the other list options: the option gets its own list.
        /// </summary>
        public static implicit operator XmlElementsExclusionsCodeStyleOption(List<StringSettingsOption> items)
        {
            return new XmlElementsExclusionsCodeStyleOption(items);
        }
    }
}

namespace Telerik.JustCode.Settings
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using Telerik.JustCode.Settings.Options;

    [DataContract(Namespace = "")]
    public class AllowedAcronymsCodeStyleOption : StringListCodeStyleOption
    {
        public AllowedAcronymsCodeStyleOption()
        {
        }

        public AllowedAcronymsCodeStyleOption(IEnumerable<StringSettingsOption> items)
            : base(items)
        {
        }

        /// <summary>
        /// Same copying conversion as the list options above, declared in the Settings namespace.
        /// </summary>
        public static implicit operator AllowedAcronymsCodeStyleOption(List<StringSettingsOption> items)
        {
            return new AllowedAcronymsCodeStyleOption(items);
        }
    }
}
