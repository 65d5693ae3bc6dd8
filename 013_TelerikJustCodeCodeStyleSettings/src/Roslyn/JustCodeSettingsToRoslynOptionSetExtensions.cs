/*
 * Builds Roslyn option sets from JustCode settings. Settings objects are walked by reflection:
 * their public instance fields whose types implement IRoslynSurrogateSettingObject are treated as
 * groups. Within each group, every field that carries a RoslynOptionMetadataAttribute is mapped to
 * a Roslyn OptionKey, and its ISettingsOption value is written into the set. A separate method
 * copies tab and indentation values from the Visual Studio formatter options for C# or Visual
 * Basic.
 */
using System;
using System.Linq;
using System.Reflection;
using Telerik.JustCode.CommonLanguageModel.Callback;
using Telerik.JustCode.Settings;
using Telerik.JustCode.Settings.Options;
using Microsoft.CodeAnalysis.Options;
using Microsoft.CodeAnalysis.Formatting;
using System.Collections.Generic;

namespace Telerik.JustCode.CodeStyleSettings.Roslyn
{
    public static class JustCodeSettingsToRoslynOptionSetExtensions
    {
        public static OptionSet WithIndentationTabsOptionSet(this OptionSet currentOptionSet, VSOptionsCallback vsSettingsCallback, string languageName)
        {
            bool useTabs;
            int tabSize;
            int indentSize;
            // Only the exact names "C#" and "Visual Basic" are accepted; any other name throws
            // ArgumentException.
            if (languageName == "C#")
            {
                useTabs = vsSettingsCallback.GetVSFormatterOptions().CSharpKeepTabs;
                tabSize = vsSettingsCallback.GetVSFormatterOptions().CSharpTabSize;
                indentSize = vsSettingsCallback.GetVSFormatterOptions().CSharpIndentSize;
            }
            else if (languageName == "Visual Basic")
            {
                useTabs = vsSettingsCallback.GetVSFormatterOptions().VisualBasicKeepTabs;
                tabSize = vsSettingsCallback.GetVSFormatterOptions().VisualBasicTabSize;
                indentSize = vsSettingsCallback.GetVSFormatterOptions().VisualBasicIndentSize;
            }
            else
            {
                throw new ArgumentException($"'{languageName}' is not Roslyn Language");
            }

            // The three values are set as per-language options keyed by languageName, so the other
            // language's settings stay as they were.
            return currentOptionSet.WithChangedOption(FormattingOptions.UseTabs, languageName, useTabs)
                .WithChangedOption(FormattingOptions.TabSize, languageName, tabSize)
                .WithChangedOption(FormattingOptions.IndentationSize, languageName, indentSize);
        }

        public static OptionSet WithCSharpFormattingOptionSet(this OptionSet currentOptionSet, IUserSettingsObjectProvider settingsProvider)
        {
            return currentOptionSet.WithJustCodeSettings<JustCode.CodeStyleSettings.CSharp.CSharpCodeStyleSettings>(settingsProvider);
        }

        public static OptionSet WithJustCodeSettings<TSettings>(this OptionSet currentOptionSet, IUserSettingsObjectProvider settingsProvider)
            where TSettings : IUserSettingsObject
        {
            var settings = settingsProvider.Get<TSettings>();
            // When the provider has no settings of this type, the option set is returned unchanged
            // instead of failing.
            if (settings == null)
            {
                return currentOptionSet;
            }

            return currentOptionSet.WithJustCodeSettings<TSettings>(settings);
        }

        public static OptionSet WithJustCodeSettings<TSettings>(this OptionSet currentOptionSet, TSettings settings)
            where TSettings : IUserSettingsObject
        {
            Type userObjectSettingSurrogateType = typeof(IRoslynSurrogateSettingObject);
            return currentOptionSet.WithJustCodeSettings<TSettings>(settings, settingType => settingType.IsImplementingInterface(userObjectSettingSurrogateType));
        }

        internal static bool IsImplementingInterface(this Type type, Type targetedInterface)
        {
            // GetInterfaces lists the interfaces a type implements, including inherited ones, but
            // not the type itself, so a field declared as IRoslynSurrogateSettingObject is not
            // matched.
            return type.GetInterfaces().Any(i => i == targetedInterface);
        }

        private static OptionSet WithJustCodeSettings<TSettings>(this OptionSet currentOptionSet, TSettings settings, Predicate<Type> filterSettings)
            where TSettings : IUserSettingsObject
        {
            Type type = typeof(TSettings);
            // Fields are read from TSettings, the static type argument, so public fields that
            // exist only on a runtime subtype of settings are not visited.
            var settingFields = type.GetFields(settingField => filterSettings(settingField.FieldType));

            OptionSet resultOptionSet = currentOptionSet;
            foreach (var field in settingFields)
            {
                // The declared field type, not the runtime type of the value, decides which option
                // fields are inspected next.
                resultOptionSet = resultOptionSet.WithJustCodeSetting(field.GetValue(settings), field.FieldType);
            }

            return resultOptionSet;
        }

        private static OptionSet WithJustCodeSetting(this OptionSet currentOptionSet, object settingValue, Type settingType)
        {
            RoslynOptionMetadataAttribute optionAttrirbute = null;

            OptionSet resultOptionSet = currentOptionSet;
            // The predicate stores each field's attribute into optionAttrirbute as a side effect.
            // Because Where is lazy, the predicate runs for a field just before the loop body sees
            // it, so optionAttrirbute belongs to the current field; materializing the sequence
            // first would leave the last field's attribute in place for every iteration.
            var fields = settingType.GetFields(f => f.TryGetRoslynOptionMetadataAttribute(out optionAttrirbute));
            OptionKey optionKey;
            object value;
            foreach (var currentField in fields)
            {
                // A field whose feature and name match no known option is skipped silently.
                if (optionAttrirbute.TryGetOptionKey(out optionKey))
                {
                    // The field's object is cast to ISettingsOption, and its Value is stored under
                    // the key as is.
                    value = ((ISettingsOption)currentField.GetValue(settingValue)).Value;
                    resultOptionSet = resultOptionSet.WithChangedOption(optionKey, value);
                }
            }
            
            return resultOptionSet;
        }

        private static IEnumerable<FieldInfo> GetFields(this Type type, Predicate<FieldInfo> condition)
        {
            return type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetField)
                .Where(fieldInfo => condition(fieldInfo));
        }

        private static bool TryGetRoslynOptionMetadataAttribute(this FieldInfo field, out RoslynOptionMetadataAttribute roslynOptionMetadataAttribute)
        {
            // GetCustomAttribute matches attributes assignable to the base type, so a
            // RoslynCSharpFormattingOptionMetadataAttribute on a field is found too.
            roslynOptionMetadataAttribute = field.GetCustomAttribute(typeof(RoslynOptionMetadataAttribute), true) as RoslynOptionMetadataAttribute;
            return roslynOptionMetadataAttribute != null;
        }
    }
}
