/*
 * Defines the blank-lines value types and their XML form. SimpleBlankLinesCodeStyleOption holds a
 * description and a minimum and maximum count, compares by all three, and reads and writes itself
 * as three child elements. BlankLinesCodeStyleOption<T> wraps such a value as a settings option;
 * on reading, it builds a fresh T and hands it the subtree of the option's element. T therefore
 * needs a public parameterless constructor and must implement IXmlSerializable, or the cast in
 * ReadXml throws. On writing, a value that is not IXmlSerializable produces no children.
 */
namespace Telerik.JustCode.CodeStyleSettings.General.BlankLines
{
    using System;
    using System.Globalization;
    using System.Runtime.Serialization;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using Telerik.JustCode.Settings.Options;

    /// <summary>
    /// The least and the most blank lines kept after a construct, with the text that describes
    /// when they apply.
    /// </summary>
    public class SimpleBlankLinesCodeStyleOption : IEquatable<SimpleBlankLinesCodeStyleOption>, IXmlSerializable
    {
        /// <summary>
        /// This form serves the XML serializer: it leaves the description null and both counts at
        /// zero.
        /// </summary>
        public SimpleBlankLinesCodeStyleOption()
            : this(null, 0, 0)
        {
        }

        public SimpleBlankLinesCodeStyleOption(string description, int minBlankLinesAfter, int maxBlankLinesAfter)
        {
            this.Description = description;
            this.MinBlankLinesAfter = minBlankLinesAfter;
            this.MaxBlankLinesAfter = maxBlankLinesAfter;
        }

        public string Description { get; set; }

        public int MinBlankLinesAfter { get; set; }

        public int MaxBlankLinesAfter { get; set; }

        public void Update(int minBlankLinesAfter, int maxBlankLinesAfter)
        {
            this.MinBlankLinesAfter = minBlankLinesAfter;
            this.MaxBlankLinesAfter = maxBlankLinesAfter;
        }

        /// <summary>
        /// Equality covers all three fields, so two options with the same counts but different
        /// descriptions are not equal. The static string.Equals compares ordinally and treats two
        /// nulls as equal.
        /// </summary>
        public bool Equals(SimpleBlankLinesCodeStyleOption other)
        {
            return !ReferenceEquals(other, null)
                && this.MinBlankLinesAfter == other.MinBlankLinesAfter
                && this.MaxBlankLinesAfter == other.MaxBlankLinesAfter
                && string.Equals(this.Description, other.Description);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as SimpleBlankLinesCodeStyleOption);
        }

        public override int GetHashCode()
        {
            // Mixes the same fields as Equals with a multiply-by-23 pattern, and a null
            // description adds 0. For example, min 1, max 2, null description: 17*23+1=392,
            // 392*23+2=9018, 9018*23+0=207414.
            return ((17 * 23 + this.MinBlankLinesAfter) * 23 + this.MaxBlankLinesAfter) * 23 + (this.Description != null ? this.Description.GetHashCode() : 0);
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the element the reader starts on, or the first one when it has not started, with
        /// the children WriteXml writes; missing ones keep their values. Stops on the element's end
        /// tag.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // A reader that has not read anything yet has no current node, so it is moved to the
            // first node before MoveToContent.
            if (reader.ReadState == ReadState.Initial)
            {
                reader.Read();
            }

            reader.MoveToContent();
            // An empty element such as <Option/> has no children, so all three values keep their
            // current ones and the reader stays on that element.
            if (reader.IsEmptyElement)
            {
                return;
            }

            // The start element's depth is kept so that the loop ends on that element's own end
            // tag, not on the end tag of a child.
            int depth = reader.Depth;
            reader.Read();
            while (!reader.EOF && !(reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth))
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    // Text, whitespace and comments between the children are stepped over one node
                    // at a time.
                    reader.Read();
                    continue;
                }

                switch (reader.Name)
                {
                    case "Description":
                        // ReadElementContentAsString moves past the child's end tag, so the loop
                        // does not call Read after a matched child.
                        this.Description = reader.ReadElementContentAsString();
                        break;
                    case "MinBlankLinesAfter":
                        // Invariant culture matches what WriteXml writes. A value that is not an
                        // integer in Int32 range throws out of ReadXml.
                        this.MinBlankLinesAfter = int.Parse(reader.ReadElementContentAsString(), CultureInfo.InvariantCulture);
                        break;
                    case "MaxBlankLinesAfter":
                        this.MaxBlankLinesAfter = int.Parse(reader.ReadElementContentAsString(), CultureInfo.InvariantCulture);
                        break;
                    default:
                        // An unknown child is skipped whole, together with everything inside it.
                        reader.Skip();
                        break;
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // A null description is written as an empty element, so it reads back as an empty
            // string rather than null.
            writer.WriteElementString("Description", this.Description ?? string.Empty);
            writer.WriteElementString("MinBlankLinesAfter", this.MinBlankLinesAfter.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("MaxBlankLinesAfter", this.MaxBlankLinesAfter.ToString(CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// A blank-lines option: a simple or a complex blank-lines value, stored as the value's own
    /// XML inside the option's element.
    /// </summary>
    public class BlankLinesCodeStyleOption<T> : ISettingsOption<T>, IXmlSerializable
    {
        public BlankLinesCodeStyleOption()
        {
        }

        public BlankLinesCodeStyleOption(T value)
        {
            this.Value = value;
        }

        public T Value { get; set; }

        object ISettingsOption.Value
        {
            get { return this.Value; }
        }

        public bool IsModified { get; set; }

        public static implicit operator BlankLinesCodeStyleOption<T>(T value)
        {
            return new BlankLinesCodeStyleOption<T>(value);
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // The stored value is replaced, not updated in place. On an empty element, the new
            // value is a default-constructed T.
            var value = Activator.CreateInstance<T>();
            if (reader.IsEmptyElement)
            {
                reader.Read();
            }
            else
            {
                // ReadSubtree limits the inner reader to this element, which is why the inner
                // ReadXml sees ReadState.Initial and advances once itself. Disposing the subtree
                // reader leaves the outer reader on this element's end tag, and the Read that
                // follows steps past it.
                using (var subtree = reader.ReadSubtree())
                {
                    ((IXmlSerializable)value).ReadXml(subtree);
                }

                reader.Read();
            }

            this.Value = value;
        }

        public void WriteXml(XmlWriter writer)
        {
            // Writes the inner children straight into the option's own element, where ReadXml
            // later looks for them through the subtree.
            var value = this.Value as IXmlSerializable;
            if (value != null)
            {
                value.WriteXml(writer);
            }
        }
    }
}
