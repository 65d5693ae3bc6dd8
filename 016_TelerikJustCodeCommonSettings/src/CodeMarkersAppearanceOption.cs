/*
 * Holds a map from code-marker names to display options, each an appearance plus an optional
 * language, with XML persistence, content equality and a diff that turns changed entries into UI
 * entries. ReadXml rebuilds the whole map from CodeMarkerDisplay elements, and WriteXml emits one
 * such element per key, so the two must agree on element names. DiffWith compares against another
 * instance of this class and wraps each differing entry with its key's UI page key. Implicit
 * conversions let the option and its dictionary stand in for each other; both directions pass the
 * same dictionary instance along.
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
    public class CodeMarkersAppearanceOption : ISettingsOption<CustomDiffMergeDictionary<String, DisplayOption>>, IStandardDiffMergeStrategy, IXmlSerializable, ISubOptionsCollection
    {
        /// <summary>
        /// Starts as an empty dictionary from the constructor; ReadXml and the implicit conversion
        /// replace it outright rather than merging into it.
        /// </summary>
        public CustomDiffMergeDictionary<String, DisplayOption> Value { get; set; }

        object ISettingsOption.Value
        {
            get { return this.Value; }
        }

        public CodeMarkersAppearanceOption()
        {
            this.Value = new CustomDiffMergeDictionary<String, DisplayOption>();
        }

        public bool IsModified { get; set; }

        /// <summary>
        /// The other collection must be a non-null instance of this class, or an ArgumentException
        /// is raised. Each differing entry becomes one OptionUIInfo that carries the entry's key,
        /// its value and the key's UI page key.
        /// </summary>
        IList<OptionUIInfo> ISubOptionsCollection.DiffWith(ISubOptionsCollection other)
        {
            if (!(other is CodeMarkersAppearanceOption))
            {
                throw new ArgumentException(String.Concat("Trying to get modified settings from an object of another type. Current type ", this.GetType(), " other type ", other.GetType()));
            }

            var codeMarkersDifference = this.Value.GetDifferingValues((other as CodeMarkersAppearanceOption).Value);
            var optionUIInfosList = new List<OptionUIInfo>();

            foreach (var codeMarkerDifference in codeMarkersDifference.Values)
            {
                optionUIInfosList.Add(new OptionUIInfo(codeMarkerDifference.Key, codeMarkerDifference.Value, codeMarkerDifference.Key.UIPageKey));
            }

            return optionUIInfosList;
        }

        #region IXmlSerializable

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// ReadOuterXml consumes the whole current element and moves the reader past it. The map is
        /// replaced before parsing, so entries from before the read never survive it.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            this.Value = new CustomDiffMergeDictionary<String, DisplayOption>();
            var element = XElement.Parse(reader.ReadOuterXml());
            foreach (var xmlElement in element.Elements("CodeMarkerDisplay"))
            {
                String name = xmlElement.Element("Name").Value;

                // Appearance must name a WarningDisplayOption member, matched case-sensitively;
                // Enum.Parse throws on any other text.
                var appearance = (WarningDisplayOption)Enum.Parse(typeof(WarningDisplayOption), xmlElement.Element("Appearance").Value);

                var languageElement = xmlElement.Element("Language");
                // Language is optional, and a missing element leaves it null.
                String language = languageElement != null ? languageElement.Value : null;

                this.Value.Add(name, new DisplayOption(language, appearance));
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (var key in this.Value.Keys)
            {
                writer.WriteStartElement("CodeMarkerDisplay");
                writer.WriteElementString("Name", key);

                writer.WriteElementString("Appearance", this.Value[key].Value.ToString());
                // A null language is written as an empty element, which ReadXml reads back as an
                // empty string rather than null.
                writer.WriteElementString("Language", this.Value[key].Language);

                writer.WriteEndElement();
            }
        }

        #endregion


        #region IEquatable

        /// <summary>
        /// With a null Value the result is 17 * 23 = 391; otherwise the dictionary's own hash is
        /// added to that.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;
            hash = hash * 23 + (this.Value != null ? (this.Value).GetHashCode() : 0);
            return hash;
        }

        public bool Equals(ISettingsOption<CustomDiffMergeDictionary<String, DisplayOption>> value)
        {
            if (ReferenceEquals(null, value))
            {
                return false;
            }
            if (ReferenceEquals(this, value))
            {
                return true;
            }
            // For the same runtime type, entries are compared pairwise in enumeration order, so
            // maps with equal content that enumerate in different orders compare unequal.
            if (this.GetType() == value.GetType())
            {
                return this.Value.SequenceEqual(value.Value);
            }

            return object.Equals(this.Value, value.Value);
        }

        public override bool Equals(object obj)
        {
            var other = obj as CodeMarkersAppearanceOption;
            if (other == null)
            {
                return false;
            }
            return this.Equals(other);
        }

        #endregion


        #region castOperators

        public static implicit operator CustomDiffMergeDictionary<String, DisplayOption>(CodeMarkersAppearanceOption value)
        {
            return value.Value;
        }

        /// <summary>
        /// The new wrapper shares the given dictionary rather than copying it, and IsModified
        /// starts false.
        /// </summary>
        public static implicit operator CodeMarkersAppearanceOption(CustomDiffMergeDictionary<String, DisplayOption> value)
        {
            return new CodeMarkersAppearanceOption { Value = value };
        }

        #endregion
    }
}
