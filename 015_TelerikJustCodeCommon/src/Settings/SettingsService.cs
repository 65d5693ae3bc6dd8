/*
 * Serves settings objects by type from a lock-guarded cache: registration only records types, and
 * the first request for a registered type builds the object, applies the providers and caches it.
 * Later requests return that same object. SettingsChanged is raised only when OnSettingsChanged is
 * called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Telerik.JustCode.Settings
{
    /// <summary>
    /// Keeps one instance of each registered settings type. An instance is built on first request
    /// with its own constructor; fields marked [DymanicDefaultValue] then take the value of the
    /// provider registered for them. Unregistered types give null.
    /// </summary>
    public class SettingsService : ISettingsService
    {
        /// <summary>
        /// All four registration categories end up in this one set, so the category is not kept and
        /// registering a type twice has no effect.
        /// </summary>
        private readonly HashSet<Type> registeredTypes = new HashSet<Type>();
        /// <summary>
        /// Holds one built object per type; filled only in GetSettingObject.
        /// </summary>
        private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
        /// <summary>
        /// Keyed by field; registering the same field again replaces its provider.
        /// </summary>
        private readonly Dictionary<FieldInfo, IDefaultValueProvider> providers = new Dictionary<FieldInfo, IDefaultValueProvider>();
        /// <summary>
        /// Guards all three collections above.
        /// </summary>
        private readonly object sync = new object();

        public event EventHandler SettingsChanged;

        public IEnumerable<Type> RegisteredTypes
        {
            // Returns a copy taken under the lock, so callers can enumerate it while registration
            // goes on.
            get { lock (this.sync) { return this.registeredTypes.ToList(); } }
        }

        public void RegisterSolutionSharedSettingObjectTypes(IEnumerable<Type> types)
        {
            this.Register(types);
        }

        public void RegisterUserSettingObjectTypes(IEnumerable<Type> types)
        {
            this.Register(types);
        }

        public void RegisterSolutionUserSettingObjectTypes(IEnumerable<Type> types)
        {
            this.Register(types);
        }

        public void RegisterProjectSettingObjectTypes(IEnumerable<Type> types)
        {
            this.Register(types);
        }

        public void RegisterDefaultValueProvider(FieldInfo field, IDefaultValueProvider provider)
        {
            lock (this.sync)
            {
                // Only objects built after this call get the provider's value; objects already
                // cached are not updated.
                this.providers[field] = provider;
            }
        }

        public T Get<T>()
        {
            return (T)this.GetSettingObject(typeof(T));
        }

        public T GetSettingObject<T>()
        {
            return this.Get<T>();
        }

        public object GetSettingObject(Type type)
        {
            lock (this.sync)
            {
                object instance;
                // Looks up the exact requested type; a cached derived type does not answer for its
                // base.
                if (!this.instances.TryGetValue(type, out instance))
                {
                    if (!this.registeredTypes.Contains(type))
                    {
                        return null;
                    }

                    // The true argument lets a non-public parameterless constructor be used.
                    instance = Activator.CreateInstance(type, true);
                    // Every registered field whose declaring type is this type or one of its bases
                    // is set; for example a field declared on base B is applied when derived D is
                    // built. The providers are called while the lock is held.
                    foreach (var provider in this.providers.Where(p => p.Key.DeclaringType.IsAssignableFrom(type)))
                    {
                        provider.Key.SetValue(instance, provider.Value.GetDefaultValue());
                    }

                    // The object is cached only after the provider values are set.
                    this.instances.Add(type, instance);
                }

                return instance;
            }
        }

        /// <summary>Tells the subscribers that settings values were changed.</summary>
        public void OnSettingsChanged()
        {
            // Copying the delegate first means an unsubscribe between the check and the call
            // cannot leave a null to invoke.
            var handler = this.SettingsChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void Register(IEnumerable<Type> types)
        {
            // The given sequence is enumerated while the lock is held.
            lock (this.sync)
            {
                foreach (var type in types)
                {
                    this.registeredTypes.Add(type);
                }
            }
        }
    }
}
