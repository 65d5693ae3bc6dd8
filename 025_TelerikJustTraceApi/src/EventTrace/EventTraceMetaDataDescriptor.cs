/*
 * Builds a lookup from (event category GUID, event type) to the payload property metadata of ETW
 * events, read from the WMI class schema under root\WMI. GetEventDescriptions walks the EventTrace
 * class down to the provider classes whose guid qualifier matches the argument, then to their
 * direct category subclasses, then to the event classes under each category. Only properties that
 * carry a WmiDataId qualifier are kept. EventFQID is the dictionary key and compares by value.
 * Array converters are stored per event id in a separate map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
namespace Telerik.JustTrace.Api.EventTrace
{
    public class EventTraceMetaDataDescriptor
    {
        private readonly Dictionary<EventFQID, IArrayConverter> arrayConverters = new Dictionary<EventFQID, IArrayConverter>();

        public EventTraceMetaDataDescriptor()
        {
            EventDescriptions = new Dictionary<EventFQID, Dictionary<string, PropertyInfo>>();
        }

        public Dictionary<EventFQID, Dictionary<string, PropertyInfo>> EventDescriptions { get; private set; }

        public void RegisterArrayConverter(IArrayConverter converter)
        {
            foreach (var @event in converter.Events)
            {
                var id = new EventFQID
                    {
                        CategoryGuid = @event.Category,
                        EventType = @event.EventType
                    };

                this.arrayConverters[id] = converter;
            }
        }

        /// <summary>
        /// Returns 0 once at least one provider class matching providerGuid has been processed, and
        /// -1 otherwise. Results accumulate in EventDescriptions across calls. A WMI NotFound error
        /// also yields -1, while any other ManagementException is rethrown. Entries added before an
        /// exception stay in the dictionary even though the call returns -1.
        /// </summary>
        public int GetEventDescriptions(Guid providerGuid)
        {
            int returnVal = -1;
            ManagementScope scope = new ManagementScope(@"\\.\root\WMI");
            ObjectQuery query = new ObjectQuery("select * from EventTrace");
            // PrototypeOnly asks WMI for the schema of the result rather than its instances. The
            // first result is then used as the EventTrace class, whose subclasses are searched.
            using (var searcher = new ManagementObjectSearcher(scope, query) { Options = { PrototypeOnly = true } })
            {
                using (var results = searcher.Get())
                {
                    try
                    {
                        using (var eventTraceObject = results.Cast<ManagementObject>().First())
                        {
                            foreach (var eventTraceClass in (eventTraceObject as ManagementClass).GetSubclasses().Cast<ManagementClass>().Where(mc => providerGuid.Equals(new Guid(mc.Qualifiers["guid"].Value as string))))
                            {
                                if (eventTraceClass != null)
                                {
                                    // EnumerateDeep = false limits this to direct subclasses. Each
                                    // one's guid qualifier becomes the CategoryGuid in the keys
                                    // below.
                                    foreach (var ETWProviderClass in eventTraceClass.GetSubclasses(new EnumerationOptions { EnumerateDeep = false }).Cast<ManagementClass>())
                                    {
                                        var providerEventGuid = new Guid(ETWProviderClass.Qualifiers["guid"].Value as string);
                                        foreach (var ETWEventClass in ETWProviderClass.GetSubclasses().Cast<ManagementClass>())
                                        {
                                            // The EventType qualifier holds either one int or an
                                            // int array. For example, a class tagged with types 1
                                            // and 2 produces two keys that share the same property
                                            // dictionary.
                                            var eventTypes = ETWEventClass.Qualifiers["EventType"].Value as int[] ?? new[] { (int)ETWEventClass.Qualifiers["EventType"].Value };
                                            // Only properties with a WmiDataId qualifier are
                                            // payload fields. PropertyInfo relies on this filter,
                                            // because it reads that qualifier without checking
                                            // that it exists.
                                            var metadataProps = ETWEventClass.Properties.Cast<PropertyData>().Where((p) =>
                                            {
                                                foreach (QualifierData qualifier in p.Qualifiers)
                                                {
                                                    if (qualifier.Name == "WmiDataId")
                                                    {
                                                        return true;
                                                    }
                                                }
                                                return false;
                                            }).ToDictionary(p => p.Name, p => new PropertyInfo(p));

                                            foreach (var type in eventTypes)
                                            {
                                                var ehtw = new EventFQID() { CategoryGuid = providerEventGuid, EventType = type };
                                                // The first class registered for a category and type
                                                // wins; later classes with the same pair are
                                                // ignored.
                                                if (!EventDescriptions.ContainsKey(ehtw))
                                                {
                                                    this.EventDescriptions.Add(ehtw, metadataProps);
                                                }
                                            }
                                        }
                                    }
                                    returnVal = 0;
                                }
                            }
                        }
                    }
                    catch (ManagementException e)
                    {
                        returnVal = -1;
                        if (e.ErrorCode != ManagementStatus.NotFound)
                        {
                            throw;
                        }
                    }
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Dictionary's default comparer uses this IEquatable&lt;EventFQID&gt;.Equals together with
        /// GetHashCode, so two separate instances with the same GUID and type find the same entry.
        /// </summary>
        public class EventFQID : IEquatable<EventFQID>
        {
            internal Guid CategoryGuid { get; set; }

            internal int EventType { get; set; }

            public bool Equals(EventFQID other)
            {
                if (other == null)
                {
                    return false;
                }

                if (this.CategoryGuid.Equals(other.CategoryGuid))
                {
                    return this.EventType.Equals(other.EventType);
                }

                return false;
            }

            public override int GetHashCode()
            {
                // XOR of the GUID hash and the event type. Equal keys therefore always hash alike;
                // distinct pairs may collide, which only costs an extra Equals check.
                return this.CategoryGuid.GetHashCode() ^ this.EventType.GetHashCode();
            }
        }

        /// <summary>
        /// Metadata for one payload property. Order is the WmiDataId position, and Type is derived
        /// through ConvertType.
        /// </summary>
        public class PropertyInfo
        {
            internal PropertyInfo(PropertyData propData)
            {
                this.Name = propData.Name;
                this.Type = propData.ConvertType();
                this.Order = (int)propData.Qualifiers["WmiDataId"].Value;

                this.IsArray = propData.IsArray;
                // For array properties, the WmiSizeIs qualifier names the property that holds the
                // element count. LengthPropertyName stays null when that qualifier is absent or
                // not a string.
                if (this.IsArray)
                {
                    var sizeIs = propData.Qualifiers.Cast<QualifierData>().FirstOrDefault(q => q.Name == "WmiSizeIs");
                    this.LengthPropertyName = sizeIs != null ? sizeIs.Value as string : null;
                }
            }

            public string Name { get; private set; }

            public Type Type { get; private set; }

            public int Order { get; private set; }

            public bool IsArray { get; private set; }

            public string LengthPropertyName { get; private set; }
        }
    }
}
