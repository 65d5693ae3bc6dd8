/*
 * An attribute that names a Roslyn option by feature, name and the type whose public static
 * properties hold it, and resolves that to an OptionKey. Resolution goes through a private
 * process-wide map. The first lookup for a container type reflects over its static IOption
 * properties and records each option under a "feature/name" key; later lookups only read the map.
 * The attribute's Language becomes the language of the returned key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis.Options;

namespace Telerik.JustCode.CodeStyleSettings.Roslyn
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class RoslynOptionMetadataAttribute : Attribute
    {
        #region Singleton Impl.

        private class RoslynOptionMetadataToOptionKeyMap
        {
            private static readonly RoslynOptionMetadataToOptionKeyMap instance = new RoslynOptionMetadataToOptionKeyMap();
            private static readonly Type optionType = typeof(IOption);

            private readonly IDictionary<string, IOption> optionMap = new Dictionary<string, IOption>();
            private readonly HashSet<Type> cachedContainers = new HashSet<Type>();
            private readonly object instanceLock = new object();

            private RoslynOptionMetadataToOptionKeyMap()
            {
            }

            public static RoslynOptionMetadataToOptionKeyMap Instance => instance;

            public bool TryGetOptionKey(RoslynOptionMetadataAttribute optionMetadata, out OptionKey optionKey)
            {
                IOption iOption;
                // Checking and filling the cache happen under one lock, so two callers do not scan
                // the same container together; the dictionary read below happens after the lock is
                // released.
                lock (instanceLock)
                {
                    if (!cachedContainers.Contains(optionMetadata.OptionContainerType))
                    {
                        this.CacheContainer(optionMetadata.OptionContainerType);
                    }
                }

                if (this.optionMap.TryGetValue(this.GetKey(optionMetadata.Feature, optionMetadata.Name), out iOption))
                {
                    // Language may be null, as it is after either constructor, which leaves the
                    // key without a language.
                    optionKey = new OptionKey(iOption, optionMetadata.Language);
                    return true;
                }

                optionKey = default(OptionKey);
                return false;
            }

            private void CacheContainer(Type roslynOptionContainerType)
            {
                // Only properties whose type implements IOption are read, such as Option<T> or
                // PerLanguageOption<T>; a property typed as IOption itself is not matched, because
                // GetInterfaces omits the type itself.
                var optionProperties = roslynOptionContainerType.GetProperties(BindingFlags.Public | BindingFlags.Static)
                    .Where(p => p.PropertyType.IsImplementingInterface(optionType));

                var roslynOptions = optionProperties
                    .Select(property => property.GetValue(null) as IOption)
                    .Where(o => o != null);

                // The container is recorded before its options are added. A duplicate feature/name
                // key, whether within this container or from an earlier one, makes Dictionary.Add
                // throw, and the container is then not scanned again.
                this.cachedContainers.Add(roslynOptionContainerType);

                foreach (var option in roslynOptions)
                {
                    this.optionMap.Add(this.GetKey(option.Feature, option.Name), option);
                }
            }

            private string GetKey(string featureName, string name)
            {
                // Feature "A" and name "B" give "A/B"; a null part is joined as empty, so a null
                // feature with name "B" gives "/B".
                return string.Join("/", featureName, name);
            }
        }
        #endregion

        #region Editor properties for Currently Project type

        public string Feature { get; set; }

        public string Name { get; set; }

        public Type OptionContainerType { get; set; }

        public bool IsPerLanguage { get; set; }

        public string Language { get; set; }

        #endregion

        #region Ctor

        public RoslynOptionMetadataAttribute()
            : this(null, null, null)
        {
        }

        public RoslynOptionMetadataAttribute(string feature, string name, Type optionContainerType)
        {
            this.Feature = feature;
            this.Name = name;
            this.OptionContainerType = optionContainerType;
        }

        #endregion

        public bool TryGetOptionKey(out OptionKey optionKey)
        {
            return RoslynOptionMetadataToOptionKeyMap.Instance.TryGetOptionKey(this, out optionKey);
        }
    }
}
