/*
 * Converts a legacy XML schema description into a CompatibilitySchemaSet whose schemas all carry
 * one negative version number. Legacy version strings get these numbers from a static registry:
 * the built-in string gets -1 and each new string gets one below the current minimum. Convert
 * walks each type element and turns each of its children into a schema element by parsing the
 * element name into value kinds, choosing a CLR type and a durable member attribute, and calling
 * SchemaElementFactory. It then resolves the type the schema belongs to, following memento and
 * redirect attributes. LoadLegacySchemas runs this on an embedded resource and registers the
 * result with CompatibilitySchemaRepository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Telerik.JustTrace.Api.Data.Memory;

namespace Telerik.JustTrace.Api.Data.FileSnapshot
{
    public static class LegacyCompatibilitySchemaConverter
    {
        /// <summary>
        /// Key that maps to -1 in the registry; LoadLegacySchemas converts the embedded schema
        /// under this key.
        /// </summary>
        public const string LastSchemalessVersion = "1.2.2.6 1.2.2.6 1.2.3.1 ";
        /// <summary>
        /// Maps each legacy version string to its negative number; it starts with one entry so that
        /// Values.Min() in GetVersionNumber always has a value.
        /// </summary>
        private static readonly Dictionary<string, int> knownLegacyVersions = new Dictionary<string, int>()
        {
            {LastSchemalessVersion, -1}
        };

        public static int GetVersionNumber(string version)
        {
            int versionNumber;

            // A string seen before returns its stored number. Example: the first unknown string
            // gets -1 - 1 = -2 and the next one -3, so numbers depend on the order of first calls.
            if (!knownLegacyVersions.TryGetValue(version, out versionNumber))
            {
                versionNumber = knownLegacyVersions.Values.Min() - 1;
                knownLegacyVersions.Add(version, versionNumber);
            }

            return versionNumber;
        }

        public static CompatibilitySchemaSet Convert(XmlReader legacySchemaReader, int version)
        {
            // Only negative numbers, such as those GetVersionNumber hands out, are accepted here.
            if (version >= 0)
            {
                throw new ArgumentException("Legacy schema versions must be negative numbers.");
            }

            var root = XElement.Load(legacySchemaReader);
            var schemas = new List<CompatibilitySchema>();

            // Each root child describes one type, and each of its children one member in document
            // order, so member ids run 0, 1, 2 and so on within each type.
            foreach (var typeElement in root.Elements())
            {
                var valueElements = typeElement.Elements();

                var schemaElements = new List<ISchemaElement>();

                var memberId = 0;
                foreach (var valueElement in valueElements)
                {
                    var rawValueType = valueElement.Name.LocalName;
                    // The element name is a ValueTypes name, optionally followed by a dot and a
                    // second one: "Array.Int" gives Array with auxiliary Int. Enum.Parse throws
                    // for a name that is not in the enum.
                    var valueTypeTokens = rawValueType.Split('.');

                    var valueType = (ValueTypes)Enum.Parse(typeof(ValueTypes), valueTypeTokens[0]);
                    ValueTypes? auxiliaryValueType = null;
                    if (valueTypeTokens.Length > 1)
                    {
                        auxiliaryValueType = (ValueTypes)Enum.Parse(typeof(ValueTypes), valueTypeTokens[1]);
                    }

                    // The text is split on '|', and a second token is a fixed array size: "x|4"
                    // gives 4, while a text without '|' gives -1, meaning no fixed count.
                    var valueEleTokens = valueElement.Value.Split('|');
                    var id = memberId++;
                    var arraySize = valueEleTokens.Length > 1 ? int.Parse(valueEleTokens[1]) : -1;
                    var isOptional = valueType == ValueTypes.Conditional;
                    var isArray = valueType == ValueTypes.Array;
                    // For Array and Conditional the auxiliary kind names the real value type; if
                    // it is absent, .Value throws InvalidOperationException.
                    var unwrappedValueType = (isOptional || isArray) ? auxiliaryValueType.Value : valueType;

                    // For some simple cases, try to add additional information
                    Type type = null;
                    DurableMemberAttribute memberAttr = null;

                    // String kinds get string-specific attributes, and CompatibleObject looks up
                    // the type named in the FieldType attribute. Every other kind goes to
                    // ToClrType, which throws for Array and Conditional.
                    switch (unwrappedValueType)
                    {
                        case ValueTypes.String:
                            type = typeof(string);
                            memberAttr = new DurableStringMemberAttribute(id);
                            break;

                        case ValueTypes.NullTerminatedString:
                            type = typeof(string);
                            memberAttr = new DurableStringMemberAttribute(id) { Kind = DurableStringKind.NullTerminated };
                            break;

                        case ValueTypes.CompatibleObject:
                            var fullName = valueElement.Attribute("FieldType").Value;
                            type = FindTypeByFullName(fullName);
                            break;

                        default:
                            type = ToClrType(unwrappedValueType);
                            break;
                    }

                    // Reached when FindTypeByFullName found no matching type.
                    if (type == null)
                    {
                        throw new InvalidOperationException(string.Format("Legacy value kind is not compatible with the compatibility framework. Xml: {0}", valueElement));
                    }

                    // An array replaces any string attribute chosen above with a collection
                    // attribute, so "Array.String" becomes string[] with
                    // DurableCollectionMemberAttribute.
                    if (isArray)
                    {
                        type = type.MakeArrayType();

                        var collectionMember = new DurableCollectionMemberAttribute(id);

                        if (arraySize != -1)
                        {
                            collectionMember.Count = arraySize;
                        }

                        memberAttr = collectionMember;
                    }
                    else
                    {
                        if (memberAttr == null)
                        {
                            memberAttr = new DurableMemberAttribute(id);
                        }
                    }

                    // Set after the attribute is chosen, so Conditional marks the member optional
                    // whichever attribute kind it got.
                    memberAttr.IsOptional = isOptional;

                    var element = SchemaElementFactory.Create(type, memberAttr);

                    if (element == null)
                    {
                        throw new InvalidOperationException(string.Format("Could not understand legacy value type '{0}.{1}' with deduced CLR type '{2}'", valueType, auxiliaryValueType, type));
                    }

                    schemaElements.Add(element);
                }

                // The Name attribute holds two comma-separated parts for TypeRef; without a comma,
                // versionStrings[1] throws IndexOutOfRangeException.
                var versionsString = typeElement.Attribute("Name").Value;
                var versionStrings = versionsString.Split(',');
                var typeRef = new TypeRef(versionStrings[0], versionStrings[1]);
                var resolvedType = typeRef.ResolveType();

                // The schema is filed under the MementoOfAttribute type if present, otherwise
                // under the RedirectCompatibleTypeAttribute NewType, otherwise under the resolved
                // type; MementoOf wins when both are set.
                var oldAttr = (MementoOfAttribute)Attribute.GetCustomAttribute(resolvedType, typeof(MementoOfAttribute));

                if (oldAttr != null)
                {
                    typeRef = new TypeRef(oldAttr.Type);
                }
                else
                {
                    var oldAttr2 = (RedirectCompatibleTypeAttribute)Attribute.GetCustomAttribute(resolvedType, typeof(RedirectCompatibleTypeAttribute));

                    if (oldAttr2 != null)
                    {
                        typeRef = new TypeRef(oldAttr2.NewType);
                    }
                }

                schemas.Add(new CompatibilitySchema(schemaElements, version, typeRef));
            }

            return new CompatibilitySchemaSet(schemas);
        }

        public static CompatibilitySchemaSet Convert(XmlReader legacySchemaReader, string versionString)
        {
            var version = GetVersionNumber(versionString);
            return Convert(legacySchemaReader, version);
        }

        public static void LoadLegacySchemas()
        {
            // The resource is read from the assembly that defines FileSnapshotUtility, and the
            // stream is disposed once the set is registered.
            using (var schemaStream = typeof(FileSnapshotUtility).Assembly.GetManifestResourceStream("Telerik.JustTrace.Api.Data.FileSnapshot.OldSnapshotSchema.xml"))
            {
                var xr = XmlReader.Create(schemaStream);

                var schemaSet = Convert(xr, LastSchemalessVersion);

                CompatibilitySchemaRepository.Instance.RegisterSchemaSet(schemaSet);
            }
        }

        /// <summary>
        /// Only loaded assemblies whose full name contains the fixed substring are scanned; the
        /// first type with an exact full-name match is returned, or null.
        /// </summary>
        private static Type FindTypeByFullName(string fullName)
        {
            return (from x in AppDomain.CurrentDomain.GetAssemblies()
                    where x.FullName.Contains("JustTrace")
                    from t in x.GetTypes()
                    where t.FullName == fullName
                    select t).FirstOrDefault();
        }

        /// <summary>
        /// Covers the primitive kinds and the listed structure kinds; Array, Conditional, the two
        /// string kinds and CompatibleObject reach the ArgumentException.
        /// </summary>
        private static Type ToClrType(this ValueTypes valueType)
        {
            switch (valueType)
            {
                case ValueTypes.Int:
                    return typeof(int);
                case ValueTypes.Long:
                    return typeof(long);
                case ValueTypes.Uint:
                    return typeof(uint);
                case ValueTypes.Ulong:
                    return typeof(ulong);
                case ValueTypes.Byte:
                    return typeof(byte);
                case ValueTypes.Bool:
                    return typeof(bool);
                case ValueTypes.Char:
                    return typeof(char);
                case ValueTypes.Double:
                    return typeof(double);
                case ValueTypes.Short:
                    return typeof(short);
                case ValueTypes.UShort:
                    return typeof(ushort);
                case ValueTypes.Guid:
                    return typeof(Guid);
                case ValueTypes.ClassField:
                    return typeof(ClassField);
                case ValueTypes.ClassLayoutInfo:
                    return typeof(ClassLayoutInfo);
                case ValueTypes.ClassDescriptor:
                    return typeof(ClassDescriptor);
                case ValueTypes.ChartData:
                    return typeof(ChartData);
                case ValueTypes.BigLayoutBitsTuple:
                    return typeof(_BigLayoutBitsTuple);
                default:
                    throw new ArgumentException(string.Format("'{0}'", valueType), "valueType");
            }
        }

        private enum ValueTypes
        {
            Array,
            Int,
            Long,
            Uint,
            Ulong,
            NullTerminatedString,
            String,
            Byte,
            Bool,
            Char,
            Double,
            Short,
            UShort,
            Guid,
            Conditional,
            ClassField,
            ClassLayoutInfo,
            ClassDescriptor,
            ChartData,
            BigLayoutBitsTuple,
            CompatibleObject
        }
    }
}
