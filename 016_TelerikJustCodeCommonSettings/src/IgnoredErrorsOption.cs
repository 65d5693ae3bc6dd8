/*
 * Persists, per file, a set of numeric identifiers of problems to ignore, keyed by a file path
 * relative to its project. WriteXml stamps the data with a Version attribute and writes one
 * FilePath element per file, each holding its IgnoredElement identifiers. ReadXml loads data only
 * when that version matches the current one, so older or unversioned data yields an empty map.
 * Equality compares the two maps key by key with set equality, so the order of identifiers never
 * matters. Implicit conversions wrap and unwrap the dictionary without copying it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Telerik.JustCode.BaseClassLibraryExtensions;
using Telerik.JustCode.Settings;
using Telerik.JustCode.Settings.Options;

namespace Telerik.JustCode.CommonSettings
{
    /// <summary>
    /// A plain set of ignored-problem identifiers; adding an identifier already present has no
    /// effect.
    /// </summary>
    public class IgnoredProblemsSet : HashSet<ulong>
    {

    }

    [XmlRoot(Namespace = "")]
    public class IgnoredErrorsOption : ISettingsOption<Dictionary<RelativeFilePath, IgnoredProblemsSet>>, IEquatable<ISettingsOption<Dictionary<RelativeFilePath,IgnoredProblemsSet>>>, IXmlSerializable
    {  
        /// <summary>
        /// Has no initializer, so it stays null until it is assigned, read from XML or set through
        /// the conversion; WriteXml needs it to be non-null.
        /// </summary>
        public Dictionary<RelativeFilePath, IgnoredProblemsSet> Value
        {
            get;
            set;
        }

        public bool IsModified
        {
            get;
            set;
        }

        object ISettingsOption.Value
        {
            get { return this.Value; }
        }
      
        #region IXmlSerializable
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Replaced before the version check, so a rejected version leaves an empty map rather
            // than null.
            this.Value = new Dictionary<RelativeFilePath, IgnoredProblemsSet>();
            var element = XElement.Parse(reader.ReadOuterXml());

            var versionAttribute = element.Attribute("Version");
            if (versionAttribute != null)
            {
                int version;
                bool isVersionParsed = Int32.TryParse(versionAttribute.Value, out version);
                // Example: Version="1", or a missing or non-numeric attribute, skips loading
                // entirely and leaves the map empty.
                if (isVersionParsed && (version == IgnoredErrorsOption.optionVersion))
                {
                    foreach (XElement xmlElement in element.Elements("FilePath"))
                    {
                        RelativeFilePath filePath = this.ReadFilePathElement(xmlElement);
                        IgnoredProblemsSet problemsSet = new IgnoredProblemsSet();

                        foreach (var ignoredElement in xmlElement.Elements("IgnoredElement"))
                        {
                            // Repeated identifiers for one file collapse into a single set entry.
                            problemsSet.Add(this.ReadIgnoredErrorElement(ignoredElement));
                        }

                        // Dictionary.Add throws ArgumentException if two FilePath elements produce
                        // keys that RelativeFilePath treats as equal.
                        this.Value.Add(filePath, problemsSet);
                    }
                }
            }
        }

        private RelativeFilePath ReadFilePathElement(XElement filePathElement)
        {
            string fileRelativePath = filePathElement.Element("FileRelativePath").Value;
            string projectRelativePath = filePathElement.Element("ProjectRelativePath").Value;

            RelativeFilePath filePath = new RelativeFilePath(fileRelativePath, projectRelativePath);
            return filePath;
        }        

        private ulong ReadIgnoredErrorElement(XElement ignoredElement)
        {
            // UInt64.Parse throws FormatException on non-numeric text and OverflowException on
            // values outside the ulong range.
            ulong textualIdentifier = UInt64.Parse(ignoredElement.Element("TextualIdentifier").Value);
            return textualIdentifier;
        }

        public void WriteXml(XmlWriter writer)
        {
            // Written on the element the caller has opened and before any child element, since
            // attributes must come before content.
            writer.WriteAttributeString("Version", IgnoredErrorsOption.optionVersion.ToString());

            foreach (var filePath in this.Value.Keys)
            {
                writer.WriteStartElement("FilePath");

                writer.WriteElementString("FileRelativePath", filePath.FileRelativePath);
                writer.WriteElementString("ProjectRelativePath", filePath.ProjectRelativePath);

                foreach (ulong textualIdentifier in this.Value[filePath])
                {
                    this.WriterIgnoreError(writer, textualIdentifier);
                }

                writer.WriteEndElement();
            }
        }

        private void WriterIgnoreError(XmlWriter writer,ulong textualIdentifier)
        {
            writer.WriteStartElement("IgnoredElement");
            writer.WriteElementString("TextualIdentifier", textualIdentifier.ToString());
            writer.WriteEndElement();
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

        public bool Equals(ISettingsOption<Dictionary<RelativeFilePath, IgnoredProblemsSet>> value)
        {
            if (ReferenceEquals(null, value))
            {
                return false;
            }
            if (ReferenceEquals(this, value))
            {
                return true;
            }
            // Same runtime type: the counts must match, and every key must be found in the other
            // map with a set-equal value or with null on both sides. Example: {a:{1,2}} equals
            // {a:{2,1}}, but it does not equal {a:{1}} or {b:{1,2}}.
            if (this.GetType() == value.GetType())
            {
                return this.Value.Count == value.Value.Count && this.Value.All(pair =>
                {
                    IgnoredProblemsSet other;
                    return value.Value.TryGetValue(pair.Key, out other) &&
                        (pair.Value == null ? other == null : other != null && pair.Value.SetEquals(other));
                });
            }

            return object.Equals(this.Value, value.Value);
        }

        public override bool Equals(object obj)
        {
            var other = obj as IgnoredErrorsOption;
            if (other == null)
            {
                return false;
            }
            return this.Equals(other);
        }
        #endregion

        #region castOperations
        public static implicit operator Dictionary<RelativeFilePath, IgnoredProblemsSet>(IgnoredErrorsOption value)
        {
            return value.Value;

        }

        public static implicit operator IgnoredErrorsOption(Dictionary<RelativeFilePath, IgnoredProblemsSet> value)
        {
            return new IgnoredErrorsOption { Value = value };
        }
        #endregion
        
        /// <summary>
        /// WriteXml stamps this value and ReadXml accepts only it, so changing it makes all earlier
        /// saved data load as an empty map.
        /// </summary>
        private static readonly int optionVersion = 2;
    }
}
