/*
 * Holds a map from hint names to on/off flags, each with an optional language, with XML
 * persistence, content equality and a diff that turns changed entries into UI entries. ReadXml
 * rebuilds the whole map from Hint elements, and WriteXml emits one such element per key with the
 * flag as lowercase text, so the two must agree on element names. DiffWith compares against
 * another instance of this class. Implicit conversions let the option and its dictionary stand in
 * for each other; both directions pass the same dictionary instance along.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Telerik.JustCode.Settings;
using Telerik.JustCode.Settings.Collections;
using Telerik.JustCode.Settings.Options;
using Telerik.JustCode.Settings.UI;

namespace Telerik.JustCode.CommonSettings
{
    [XmlRoot(Namespace = "")]
    public class HintsOption : ISettingsOption<CustomDiffMergeDictionary<String, HintBoolOption>>, IStandardDiffMergeStrategy, IXmlSerializable, ISubOptionsCollection
    {
        public CustomDiffMergeDictionary<String, HintBoolOption> Value { get; set; }

        object ISettingsOption.Value
        {
            get { return this.Value; }
        }

        public HintsOption()
        {
            this.Value = new CustomDiffMergeDictionary<String, HintBoolOption>();
        }

        public bool IsModified { get; set; }

        /// <summary>
        /// The other collection must be a non-null instance of this class, or an ArgumentException
        /// is raised. Each differing entry becomes one OptionUIInfo that carries the entry's key,
        /// its value and the key's UI page key.
        /// </summary>
        IList<OptionUIInfo> ISubOptionsCollection.DiffWith(ISubOptionsCollection other)
        {
            if (!(other is HintsOption))
            {
                throw new ArgumentException(String.Concat("Trying to get modified settings from an object of another type. Current type ", this.GetType(), " other type ", other.GetType()));
            }

            var hintsDifference = this.Value.GetDifferingValues((other as HintsOption).Value);
            var optionUIInfosList = new List<OptionUIInfo>();

            foreach (var hintDifference in hintsDifference.Values)
            {
                optionUIInfosList.Add(new OptionUIInfo(hintDifference.Key, hintDifference.Value, hintDifference.Key.UIPageKey));
            }

            return optionUIInfosList;
        }

        #region IXmlSerializable

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// ReadOuterXml consumes the current element and moves the reader past it. The map is
        /// replaced first, so earlier entries never survive a read.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            this.Value = new CustomDiffMergeDictionary<String, HintBoolOption>();
            var element = XElement.Parse(reader.ReadOuterXml());
            foreach (var xmlElement in element.Elements("Hint"))
            {
                String name = xmlElement.Element("Name").Value;

                Boolean enabled;
                // Text that is not a Boolean leaves enabled false. The parse ignores case, so the
                // lowercase text from WriteXml reads back. The Enabled element itself must be
                // present, since its Value is read directly.
                Boolean.TryParse(xmlElement.Element("Enabled").Value, out enabled);

                var languageElement = xmlElement.Element("Language");

                // Language stays null when its element is missing.
                String language = null;
                if (languageElement != null)
                {
                    language = languageElement.Value;
                }

                this.Value.Add(name, new HintBoolOption(language, enabled));
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (var key in this.Value.Keys)
            {
                writer.WriteStartElement("Hint");
                writer.WriteElementString("Name", key.ToString());

                // Lowercased so the stored text is true or false rather than True or False.
                writer.WriteElementString("Enabled", this.Value[key].Value.ToString().ToLowerInvariant());
                // A null language is written as an empty element and reads back as an empty
                // string.
                writer.WriteElementString("Language", this.Value[key].Language);

                writer.WriteEndElement();
            }
        }

        #endregion


        #region IEquatable

        /// <summary>
        /// With a null Value the result is 17 * 23 = 391.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;
            hash = hash * 23 + (this.Value != null ? this.Value.GetHashCode() : 0);
            return hash;
        }

        public bool Equals(ISettingsOption<CustomDiffMergeDictionary<String, HintBoolOption>> value)
        {
            if (ReferenceEquals(null, value))
            {
                return false;
            }
            if (ReferenceEquals(this, value))
            {
                return true;
            }
            // Same runtime type: pairs are compared in enumeration order, so equal content in a
            // different order compares unequal.
            if (this.GetType() == value.GetType())
            {
                return this.Value.SequenceEqual(value.Value);
            }

            return object.Equals(this.Value, value.Value);
        }

        public override bool Equals(object obj)
        {
            var other = obj as HintsOption;
            if (other == null)
            {
                return false;
            }
            return this.Equals(other);
        }

        #endregion


        #region castOperators

        public static implicit operator CustomDiffMergeDictionary<String, HintBoolOption>(HintsOption value)
        {
            return value.Value;
        }

        /// <summary>
        /// Shares the given dictionary rather than copying it.
        /// </summary>
        public static implicit operator HintsOption(CustomDiffMergeDictionary<String, HintBoolOption> value)
        {
            return new HintsOption { Value = value };
        }

        #endregion


    }
}
