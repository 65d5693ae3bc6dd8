/*
 * Holds named values to be written as one XML element, and rebuilds such holders from XML strings.
 * When writing, a nested SerializationInfo becomes a child element (recursively), an XElement is
 * added as a child, and any other value becomes an attribute. Each Create* factory parses the
 * string with Verify, pulls a fixed set of named elements, copies the root's attributes into the
 * store, and returns null on empty or unparsable input. GetXmlStream, GetString and ToString
 * serialise the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
namespace Telerik.Windows.Diagrams.Core
{
	public class SerializationInfo
	{
		private readonly Dictionary<string, object> propertyStore;
		/// <summary>
		/// An empty value makes NodeName fall back to the owner type's short name.
		/// </summary>
		private readonly string nodeName = string.Empty;
		public SerializationInfo(Type ownerType)
		{
			this.propertyStore = new Dictionary<string, object>();
			this.OwnerType = ownerType;
		}
		public SerializationInfo(string nodeName, Type ownerType) : this(ownerType)
		{
			this.nodeName = nodeName;
		}
		/// <summary>
		/// Leaves OwnerType null, so GetXml writes no Type attribute.
		/// </summary>
		public SerializationInfo(string nodeName)
		{
			this.propertyStore = new Dictionary<string, object>();
			this.nodeName = nodeName;
		}
		public Type OwnerType
		{
			get;
			set;
		}
		protected string FullName
		{
			get
			{
				if (this.OwnerType != null)
				{
					return this.OwnerType.FullName;
				}
				return string.Empty;
			}
		}
		protected string NodeName
		{
			get
			{
				if (string.IsNullOrEmpty(this.nodeName))
				{
					return this.OwnerType.Name;
				}
				return this.nodeName;
			}
		}
		/// <summary>
		/// Reading a missing name adds it with a null value. When written, that null goes to
		/// SetAttributeValue, which adds no attribute.
		/// </summary>
		public object this[string propertyName]
		{
			get
			{
				if (!this.propertyStore.ContainsKey(propertyName))
				{
					this.propertyStore.Add(propertyName, null);
				}
				return this.propertyStore[propertyName];
			}
			set
			{
				this.propertyStore[propertyName] = value;
			}
		}
		/// <summary>
		/// The flag only chooses between the items factory and the diagram factory.
		/// </summary>
		[ObsoleteAttribute("Use CreateitemsInfo, CreateDiagramInfo or CreateMetadataInfo methods.")]
		public static SerializationInfo Create(string serializationInfoValue, bool isItemSerialization = false)
		{
			if (!isItemSerialization)
			{
				return SerializationInfo.CreateDiagramInfo(serializationInfoValue);
			}
			return SerializationInfo.CreateItemsInfo(serializationInfoValue);
		}
		/// <summary>
		/// Each named element is the first match in document order at any depth, or null if absent.
		/// Kept as XElement, it is written back as a child. Root attributes are copied last as
		/// strings, so a root attribute named, say, Background replaces the element stored under
		/// that key.
		/// </summary>
		public static SerializationInfo CreateItemsInfo(string serializationString)
		{
			XDocument xml = null;
			if (SerializationInfo.Verify(serializationString, out xml))
			{
				SerializationInfo serializationInfo = new SerializationInfo(string.Empty);
				serializationInfo["Background"] = xml.Descendants("Background").FirstOrDefault<XElement>();
				serializationInfo["BorderBrush"] = xml.Descendants("BorderBrush").FirstOrDefault<XElement>();
				serializationInfo["Foreground"] = xml.Descendants("Foreground").FirstOrDefault<XElement>();
				serializationInfo["Stroke"] = xml.Descendants("Stroke").FirstOrDefault<XElement>();
				serializationInfo["Image"] = xml.Descendants("Image").FirstOrDefault<XElement>();
				SerializationInfo.ExtractAttributes(serializationInfo, xml.Root);
				return serializationInfo;
			}
			return null;
		}
		public static SerializationInfo CreateDiagramInfo(string serializationString)
		{
			XDocument xml = null;
			if (SerializationInfo.Verify(serializationString, out xml))
			{
				SerializationInfo serializationInfo = new SerializationInfo(string.Empty);
				serializationInfo["Groups"] = xml.Descendants("Groups").FirstOrDefault<XElement>();
				serializationInfo["Shapes"] = xml.Descendants("Shapes").FirstOrDefault<XElement>();
				serializationInfo["Connections"] = xml.Descendants("Connections").FirstOrDefault<XElement>();
				serializationInfo["Metadata"] = xml.Descendants("Metadata").FirstOrDefault<XElement>();
				SerializationInfo.ExtractAttributes(serializationInfo, xml.Root);
				return serializationInfo;
			}
			return null;
		}
		public static SerializationInfo CreateMetadataInfo(string serializationString)
		{
			XDocument xml = null;
			if (SerializationInfo.Verify(serializationString, out xml))
			{
				SerializationInfo serializationInfo = new SerializationInfo(string.Empty);
				serializationInfo["Background"] = xml.Descendants("Background").FirstOrDefault<XElement>();
				serializationInfo["GraphPaperLineStroke"] = xml.Descendants("GraphPaperLineStroke").FirstOrDefault<XElement>();
				// The string is parsed again to read Title and Description only as direct children
				// of the root. They are kept as text values, so GetXml writes them as attributes.
				XElement xElement = XElement.Parse(serializationString);
				if (xElement.Element("Title") != null)
				{
					serializationInfo["Title"] = xElement.Element("Title").Value;
				}
				if (xElement.Element("Description") != null)
				{
					serializationInfo["Description"] = xElement.Element("Description").Value;
				}
				SerializationInfo.ExtractAttributes(serializationInfo, xml.Root);
				return serializationInfo;
			}
			return null;
		}
		public XElement GetXml()
		{
			XElement xElement = new XElement(this.NodeName);
			if (!string.IsNullOrEmpty(this.FullName))
			{
				// The attribute holds the owner type's namespace-qualified full name.
				xElement.SetAttributeValue("Type", this.FullName);
			}
			foreach (string key in this.propertyStore.Keys)
			{
				object value = this.propertyStore[key];
				SerializationInfo serializationInfo = value as SerializationInfo;
				if (serializationInfo != null)
				{
					xElement.Add(serializationInfo.GetXml());
				}
				else
				{
					XElement childElement = value as XElement;
					if (childElement != null)
					{
						// Elements taken from a parsed document already have a parent, so LINQ to
						// XML adds a copy rather than moving them.
						xElement.Add(childElement);
					}
					else
					{
						xElement.SetAttributeValue(key, this.propertyStore[key]);
					}
				}
			}
			return xElement;
		}
		public string GetString()
		{
			StreamReader streamReader = new StreamReader(this.GetXmlStream());
			return streamReader.ReadToEnd();
		}
		/// <summary>
		/// Copies every key from the other holder, overwriting values already stored under the same
		/// name.
		/// </summary>
		public void Merge(SerializationInfo serializationInfo)
		{
			foreach (string key in serializationInfo.propertyStore.Keys)
			{
				this[key] = serializationInfo[key];
			}
		}
		/// <summary>
		/// Flushing pushes buffered output into the stream, and resetting Position to 0 lets
		/// callers such as GetString read from the start.
		/// </summary>
		public Stream GetXmlStream()
		{
			XDocument xDocument = new XDocument();
			xDocument.Add(this.GetXml());
			MemoryStream memoryStream = new MemoryStream();
			XmlWriter xmlWriter = XmlWriter.Create(memoryStream);
			xDocument.WriteTo(xmlWriter);
			xmlWriter.Flush();
			memoryStream.Position = 0L;
			return memoryStream;
		}
		public override string ToString()
		{
			return this.GetString();
		}
		private static void ExtractAttributes(SerializationInfo serializationInfo, XElement element)
		{
			foreach (XAttribute attribute in element.Attributes())
			{
				serializationInfo[attribute.Name.LocalName] = attribute.Value;
			}
		}
		/// <summary>
		/// Null or empty input fails without parsing, and any parse exception is swallowed as
		/// failure. The out document is always non-null, but it is empty unless the method returns
		/// true.
		/// </summary>
		private static bool Verify(string serializationString, out XDocument xml)
		{
			if (string.IsNullOrEmpty(serializationString))
			{
				xml = new XDocument();
				return false;
			}
			bool parseFailed = false;
			try
			{
				xml = XDocument.Parse(serializationString);
			}
			catch
			{
				xml = new XDocument();
				parseFailed = true;
			}
			return !parseFailed;
		}
	}
}
