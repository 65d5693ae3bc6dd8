namespace Telerik.JustCode.CodeStyleSettings.General.BlankLines
{
    using System;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    /// <summary>
    /// Represents blank lines code style options
    /// </summary>
    public class ComplexBlankLinesCodeStyleOption : IEquatable<ComplexBlankLinesCodeStyleOption>, IXmlSerializable
    {
        /// <summary>
        /// Gets or sets blank lines that have to be added 
        /// after the current construct if the next construct is of the same type
        /// </summary>
        public SimpleBlankLinesCodeStyleOption BlankLinesAfterIfNextConstructIsSimilar { get; set; }

        /// <summary>
        /// Gets or sets blank lines that have to be added 
        /// after the current construct if the next construct 
        /// is different
        /// </summary>
        public SimpleBlankLinesCodeStyleOption BlankLinesAfterIfNextConstructIsDifferent { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ComplexBlankLinesCodeStyleOption"/> class.
        /// </summary>
        public ComplexBlankLinesCodeStyleOption()
            : this(null, null) 
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ComplexBlankLinesCodeStyleOption" /> class.
        /// </summary>
        /// <param name="blankLinesAfterIfNextConstructIsSimilar">Blank lines after if next construct is similar.</param>
        /// <param name="blankLinesAfterIfNextConstructIsDifferent">Blank lines after if next construct is different.</param>
        public ComplexBlankLinesCodeStyleOption(SimpleBlankLinesCodeStyleOption blankLinesAfterIfNextConstructIsSimilar, SimpleBlankLinesCodeStyleOption blankLinesAfterIfNextConstructIsDifferent)
        {
            // Either part may be null. Equals, GetHashCode, WriteXml and Update all treat a null
            // part as absent instead of failing.
            this.BlankLinesAfterIfNextConstructIsSimilar = blankLinesAfterIfNextConstructIsSimilar;
            this.BlankLinesAfterIfNextConstructIsDifferent = blankLinesAfterIfNextConstructIsDifferent;  
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="other">The object to compare with the current object.</param>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        /// <filterpriority>2</filterpriority>
        public bool Equals(ComplexBlankLinesCodeStyleOption other)
        {
            // A null argument is never equal, so a non-null instance never matches null.
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The parts are unequal when exactly one side holds a value, whatever that value is.
            // Two nulls count as equal.
            if (!ReferenceEquals(this.BlankLinesAfterIfNextConstructIsSimilar, null) != !ReferenceEquals(other.BlankLinesAfterIfNextConstructIsSimilar, null))
            {
                return false;
            }

            // This is reached only after the null check above, so the value comparison runs only
            // when both sides are non-null.
            if (this.BlankLinesAfterIfNextConstructIsSimilar != null && other.BlankLinesAfterIfNextConstructIsSimilar != null && !this.BlankLinesAfterIfNextConstructIsSimilar.Equals(other.BlankLinesAfterIfNextConstructIsSimilar))
            {
                return false;
            }

            // The same null-presence rule is applied to the second part.
            if (!ReferenceEquals(this.BlankLinesAfterIfNextConstructIsDifferent, null) != !ReferenceEquals(other.BlankLinesAfterIfNextConstructIsDifferent, null))
            {
                return false;
            }

            if (this.BlankLinesAfterIfNextConstructIsDifferent != null && other.BlankLinesAfterIfNextConstructIsDifferent != null && !this.BlankLinesAfterIfNextConstructIsDifferent.Equals(other.BlankLinesAfterIfNextConstructIsDifferent))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>true if the specified <see cref="System.Object" /> is equal to this instance; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            // Any object that is not this type, including null, compares unequal without throwing.
            var other = obj as ComplexBlankLinesCodeStyleOption;

            if (other == null)
            {
                return false;
            }

            return this.Equals(other);
        }

        /// <summary>
        /// Returns a hash code for this object.
        /// </summary>
        /// <returns>A hash code for the current <see cref="T:System.Object"/>.</returns>
        /// <filterpriority>2</filterpriority>
        public override int GetHashCode()
        {
            // The seed and multiplier are combined in the order of the properties, so swapping the
            // two parts usually changes the hash. A null part adds 0, which keeps the hash
            // consistent with Equals treating two nulls as equal. The arithmetic is unchecked and
            // may wrap without error.
            int result = 17;

            result = (result * 23) + (this.BlankLinesAfterIfNextConstructIsSimilar != null ? this.BlankLinesAfterIfNextConstructIsSimilar.GetHashCode() : 0);
            result = (result * 23) + (this.BlankLinesAfterIfNextConstructIsDifferent != null ? this.BlankLinesAfterIfNextConstructIsDifferent.GetHashCode() : 0);

            return result;
        }
        
        /// <summary>
        /// This method is reserved and should not be used. When implementing the IXmlSerializable interface, you should return null (Nothing in Visual Basic) from this method, and instead, if specifying a custom schema is required, apply the <see cref="T:System.Xml.Serialization.XmlSchemaProviderAttribute"/> to the class.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Xml.Schema.XmlSchema"/> that describes the XML representation of the object that is produced by the <see cref="M:System.Xml.Serialization.IXmlSerializable.WriteXml(System.Xml.XmlWriter)"/> method and consumed by the <see cref="M:System.Xml.Serialization.IXmlSerializable.ReadXml(System.Xml.XmlReader)"/> method.
        /// </returns>
        public XmlSchema GetSchema()
        {
            // A null schema means the element layout is defined only by ReadXml and WriteXml.
            return null;
        }

        /// <summary>
        /// Generates an object from its XML representation.
        /// </summary>
        /// <param name="reader">The <see cref="T:System.Xml.XmlReader"/> stream from which the object is deserialized.</param>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            // This first Read moves onto the wrapper element. Its name is captured so that the
            // matching end tag can stop the loop.
            reader.Read();
            string rootElement = reader.Name;

            var rootEnded = false;

            // The loop ends at the wrapper's end tag or at end of input, whichever comes first.
            // Unknown elements are skipped.
            while (!rootEnded && reader.Read())
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        // Element names must match those written by WriteXml exactly. A part whose
                        // element is absent keeps its current value, so a missing element does not
                        // reset it to null.
                        if (reader.Name == "BlankLinesAfterIfNextConstructIsSimilar")
                        {
                            this.BlankLinesAfterIfNextConstructIsSimilar = new SimpleBlankLinesCodeStyleOption();
                            // ReadSubtree keeps the child reader inside this element, so it cannot
                            // consume the wrapper's end tag.
                            this.BlankLinesAfterIfNextConstructIsSimilar.ReadXml(reader.ReadSubtree());
                        }
                        else if (reader.Name == "BlankLinesAfterIfNextConstructIsDifferent")
                        {
                            this.BlankLinesAfterIfNextConstructIsDifferent = new SimpleBlankLinesCodeStyleOption();
                            this.BlankLinesAfterIfNextConstructIsDifferent.ReadXml(reader.ReadSubtree());
                        }

                        break;
                    case System.Xml.XmlNodeType.EndElement:
                        // A nested end tag that has the same name as the wrapper would also end
                        // the loop early.
                        if (reader.Name == rootElement)
                        {
                            rootEnded = true;
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Converts an object into its XML representation.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.Xml.XmlWriter"/> stream to which the object is serialized.</param>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // A null part writes no element. When it is read back, that part keeps whatever value
            // the target already had.
            if (this.BlankLinesAfterIfNextConstructIsSimilar != null)
            {
                writer.WriteStartElement("BlankLinesAfterIfNextConstructIsSimilar");
                this.BlankLinesAfterIfNextConstructIsSimilar.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (this.BlankLinesAfterIfNextConstructIsDifferent != null)
            {
                writer.WriteStartElement("BlankLinesAfterIfNextConstructIsDifferent");
                this.BlankLinesAfterIfNextConstructIsDifferent.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Updates the specified min blank lines after.
        /// </summary>
        /// <param name="minBlankLinesAfter">The min blank lines after.</param>
        /// <param name="maxBlankLinesAfter">Max blank lines after.</param>
        public void Update(int minBlankLinesAfter, int maxBlankLinesAfter)
        {
            // The same bounds are passed to both non-null parts. A null part is skipped.
            if (this.BlankLinesAfterIfNextConstructIsSimilar != null)
            {
                this.BlankLinesAfterIfNextConstructIsSimilar.Update(minBlankLinesAfter, maxBlankLinesAfter);
            }

            if (this.BlankLinesAfterIfNextConstructIsDifferent != null)
            {
                this.BlankLinesAfterIfNextConstructIsDifferent.Update(minBlankLinesAfter, maxBlankLinesAfter);
            }
        }
    }
}
