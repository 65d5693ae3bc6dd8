/*
 * Exposes a settings object's options as a flat list of dotted keys, and reads, writes or resets
 * them by reflection. GetAllCodeStyleOptions walks the public instance fields and properties of
 * the concrete type. Each member with a UI metadata attribute becomes one entry, and other data
 * members are descended into with a "Name." prefix. GetObjectAndFieldOrProperty resolves such a
 * key by walking from this object one segment at a time. SetFormatterOption, GetCodeStyleOption
 * and SetAllLearnedValues therefore all rely on keys produced by that walk.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.Serialization;

namespace Telerik.JustCode.CodeStyleSettings.General
{
	[DataContract(Namespace = "")]
	public abstract class CodeStyleSettingsBase
	{
		public CodeStyleSettingsBase()
		{
            GetAllCodeStyleOptions();
		}

        /// <summary>
        /// Supplied by derived types and read only for options whose attribute sets
        /// AllowEmptyPreview to false, using the member name plus "SelectedPreview" or
        /// "DeselectedPreview".
        /// </summary>
        protected abstract ResourceManager PreviewResourceManager
        {
            get;
        }

        /// <summary>
        /// The result is a lazy iterator, so reflection, and any missing-preview or
        /// duplicate-attribute exception, happens while it is enumerated. Each new enumeration
        /// reflects over the type again.
        /// </summary>
        public IEnumerable<CodeStyleOptionUIMetadata> GetAllCodeStyleOptions()
		{
            return GetAllCodeStyleOptions(GetType(), "");
        }

        /// <summary>
        /// The value must be assignable to the resolved member's type, or the reflection call
        /// throws. If the last segment matches no member, nothing is written.
        /// </summary>
        public void SetFormatterOption(CodeStyleOptionKey key, object value)
        {
            object owner;
            FieldInfo field;
            PropertyInfo property;

            this.GetObjectAndFieldOrProperty(key, out owner, out field, out property);

            // The resolver leaves at most one of field and property non-null, so at most one of
            // these two writes runs.
            if (field != null)
            {
                field.SetValue(owner, value);
            }

            if (property != null)
            {
                property.SetValue(owner, value, null);
            }
        }

        /// <summary>
        /// A null result means either that the last segment matched no member or that the member
        /// holds null; callers cannot tell these apart.
        /// </summary>
        public object GetCodeStyleOption(CodeStyleOptionKey key)
        {
            object owner;
            FieldInfo field;
            PropertyInfo property;

            this.GetObjectAndFieldOrProperty(key, out owner, out field, out property);

            if (field != null)
            {
                return field.GetValue(owner);
            }

            if (property != null)
            {
                return property.GetValue(owner, null);
            }

            return null;
        }

        /// <summary>
        /// Finds the current instance of each learnable option through its dotted key and calls its
        /// parameterless SetToLearnedValue by reflection. Options of other types are left
        /// untouched. A null option instance makes Invoke throw, because the method is called on
        /// that instance.
        /// </summary>
        public void SetAllLearnedValues()
        {
            foreach (var option in this.GetAllCodeStyleOptions())
            {
                if (IsLearnableCodeStyleOption(option.Type))
                {
                    object owner;
                    FieldInfo field = null;
                    PropertyInfo property = null;

                    this.GetObjectAndFieldOrProperty(option.Key, out owner, out field, out property);

                    if (field != null)
                    {
                        option.Type.GetMethod("SetToLearnedValue").Invoke(field.GetValue(owner), new object[] { });
                    }
                    else if (property != null)
                    {
                        option.Type.GetMethod("SetToLearnedValue").Invoke(property.GetValue(owner, null), new object[] { });
                    }
                }
            }
        }

	    /// <summary>
	    /// Climbs the base-type chain, so a type deriving from a closed
	    /// LearnableCodeStyleOption&lt;T&gt; also counts. Comparing generic definitions makes any
	    /// type argument match.
	    /// </summary>
	    private bool IsLearnableCodeStyleOption(Type type)
	    {
            while (type != null)
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(LearnableCodeStyleOption<>))
                {
                    return true;
                }

                type = type.BaseType;
            }

            return false;
        }

        /// <summary>
        /// Each segment is looked up on the object reached by the previous one. On return, owner
        /// holds the last segment and field or property describes that member. For
        /// "Spaces.AfterComma", owner is the object held in Spaces and field is AfterComma. Fields
        /// are tried before properties.
        /// </summary>
        private void GetObjectAndFieldOrProperty(CodeStyleOptionKey key, out object owner, out FieldInfo field, out PropertyInfo property)
        {
            string[] parts = key.Key.Split('.');
            owner = null;
            object current = this;
            field = null;
            property = null;

            foreach (string part in parts)
            {
                // Read before stepping further, so that owner ends up as the parent of the final
                // member and not the member's value.
                owner = current;
                property = null;
                // On the last segment, property stays null whenever a field matches, which keeps
                // the "only one of field or property" rule.
                field = owner.GetType().GetField(part);

                if (field != null)
                {
                    // If this value is null, the next segment's owner.GetType() throws
                    // NullReferenceException.
                    current = field.GetValue(current);
                    continue;
                }

                // When a segment matches neither a field nor a property, current is unchanged, and
                // the next segment is looked up on the same object.
                property = owner.GetType().GetProperty(part);

                if (property != null)
                {
                    current = property.GetValue(current, null);
                }
            }
        }

        /// <summary>
        /// The key combines prefix and member name, but previews are looked up by member name
        /// alone. For member AfterComma under prefix "Spaces.", the key is "Spaces.AfterComma" and
        /// the resources read are "AfterCommaSelectedPreview" and "AfterCommaDeselectedPreview". A
        /// missing string throws; with AllowEmptyPreview both previews stay empty.
        /// </summary>
        private CodeStyleOptionUIMetadata GetCodeStyleOptionUIMetadata(CodeStyleOptionUIMetadataAttribute metadataAttribute, Type memberType, string memberName, string prefix)
        {
            string metadataKey = prefix + memberName;
            string selectedPreview = string.Empty;
            string deselectedPreview = string.Empty;

            if (!metadataAttribute.AllowEmptyPreview)
            {
                selectedPreview = PreviewResourceManager.GetString(memberName + "SelectedPreview");
                if (selectedPreview == null)
                {
                    throw new Exception(string.Format("No preview found for {0} selected", metadataKey));
                }

                deselectedPreview = PreviewResourceManager.GetString(memberName + "DeselectedPreview");
                if (deselectedPreview == null)
                {
                    throw new Exception(string.Format("No preview found for {0} deselected", metadataKey));
                }
            }

            // A numeric attribute carries MinValue, MaxValue and ChangeStep, which only the
            // numeric metadata type can hold. Any other attribute yields plain metadata.
            var numericMetadataAttribute = metadataAttribute as NumericCodeStyleOptionUIMetadataAttribute;

            if (numericMetadataAttribute != null)
            {
                return new NumericCodeStyleOptionUIMetadata(new CodeStyleOptionKey(metadataKey), numericMetadataAttribute.Name, numericMetadataAttribute.GroupName, numericMetadataAttribute.SubGroupName, selectedPreview, deselectedPreview, memberType)
                {
                    UserData = metadataAttribute.UserData,
                    PageKey = metadataAttribute.PageKey,
                    MinValue = numericMetadataAttribute.MinValue,
                    MaxValue = numericMetadataAttribute.MaxValue,
                    ChangeStep = numericMetadataAttribute.ChangeStep
                };
            }
            else
            {
                return new CodeStyleOptionUIMetadata(new CodeStyleOptionKey(metadataKey), metadataAttribute.Name, metadataAttribute.GroupName, metadataAttribute.SubGroupName, selectedPreview, deselectedPreview, memberType)
                {
                    UserData = metadataAttribute.UserData,
                    PageKey = metadataAttribute.PageKey
                };
            }
        }

        /// <summary>
        /// Fields are yielded before properties, and members marked IgnoreInUI are skipped
        /// entirely. A member with no metadata attribute and no DataMember produces nothing.
        /// Recursion uses the declared member type, not the runtime type of its value.
        /// </summary>
        private IEnumerable<CodeStyleOptionUIMetadata> GetAllCodeStyleOptions(Type type, string prefix)
		{
            var fieldsBindingFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetField;
			foreach (FieldInfo field in type.GetFields(fieldsBindingFlags).Where(f => !ShouldIgnore(f)))
			{
                var metadataAttribute = GetFormatterOptionAttribute(field);

                if (metadataAttribute != null)
                {
                    // The current field is a valid code style option.
                    yield return GetCodeStyleOptionUIMetadata(metadataAttribute, field.FieldType, field.Name, prefix);
                } 
                else if (field.GetCustomAttributes(typeof(DataMemberAttribute), false).Length > 0)
                {
                    // The current field is a valid complex option type - recurse into it.
                    foreach (var subOption in GetAllCodeStyleOptions(field.FieldType, prefix + field.Name + "."))
                    {
                        yield return subOption;
                    }
                }
            }

            var propertiesBindingFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty;
            foreach (PropertyInfo property in type.GetProperties(propertiesBindingFlags).Where(p => !ShouldIgnore(p)))
            {
                var metadataAttribute = GetFormatterOptionAttribute(property);

                if (metadataAttribute != null)
                {
                    // The current property is a valid code style option.
                    yield return GetCodeStyleOptionUIMetadata(metadataAttribute, property.PropertyType, property.Name, prefix);
                }
                else if (property.GetCustomAttributes(typeof(DataMemberAttribute), false).Length > 0)
                {
                    // The current property is a valid complex option type - recurse into it.
                    foreach (var subOption in GetAllCodeStyleOptions(property.PropertyType, prefix + property.Name + "."))
                    {
                        yield return subOption;
                    }
                }
            }
        }

        /// <summary>
        /// Derived attribute types also match the type filter. Finding none means "not a leaf
        /// option", while finding two is treated as a configuration error and throws.
        /// </summary>
        private CodeStyleOptionUIMetadataAttribute GetFormatterOptionAttribute(FieldInfo field)
        {
            object[] attributes = field.GetCustomAttributes(typeof(CodeStyleOptionUIMetadataAttribute), false);
            if (attributes.Length < 1)
            {
                return null;
            }

            if (attributes.Length > 1)
            {
                throw new Exception(string.Format("Field with multiple FormatterOptionAttributes: {0}.{1}", field.DeclaringType.Name, field.Name));
            }

            var metadataAttribute = (CodeStyleOptionUIMetadataAttribute)attributes[0];
            return metadataAttribute;
        }

        /// <summary>
        /// Property twin of the field overload, with the same none/one/many rules.
        /// </summary>
        private CodeStyleOptionUIMetadataAttribute GetFormatterOptionAttribute(PropertyInfo property)
        {
            object[] attributes = property.GetCustomAttributes(typeof(CodeStyleOptionUIMetadataAttribute), false);
            if (attributes.Length < 1)
            {
                return null;
            }

            if (attributes.Length > 1)
            {
                throw new Exception(string.Format("Property with multiple FormatterOptionAttributes: {0}.{1}", property.DeclaringType.Name, property.Name));
            }

            var metadataAttribute = (CodeStyleOptionUIMetadataAttribute)attributes[0];
            return metadataAttribute;
        }

        /// <summary>
        /// GetCustomAttributes returns an array rather than null, so the pattern always binds, and
        /// only the length decides. Inherit is false, so only attributes declared directly on the
        /// member count.
        /// </summary>
        private bool ShouldIgnore(MemberInfo memberInfo)
        {
            return memberInfo.GetCustomAttributes(typeof(IgnoreInUIAttribute), false) is object[] attributes && attributes.Length > 0;
        }
    }
}
