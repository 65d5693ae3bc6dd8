using System;
using System.Collections.Generic;
using System.Reflection;
using Telerik.JustCode.CommonLanguageModel.Callback;

namespace Telerik.JustCode.Settings
{
    /// <summary>A settings object the settings service keeps one instance of.</summary>
    public interface IUserSettingsObject
    {
    }

    /// <summary>A settings object shared through the solution.</summary>
    public interface ISharedSettingObject : IUserSettingsObject
    {
    }

    public interface ISolutionUserSettingsObject
    {
    }

    public interface IProjectSettingsObject
    {
    }

    /// <summary>Marks settings and options that are merged member by member.</summary>
    public interface IStandardDiffMergeStrategy
    {
    }

    /// <summary>Marks a settings object with fields whose defaults come from providers.</summary>
    public interface IDynamicDefaultValueSetting
    {
    }

    /// <summary>The field's default value comes from the provider registered for its type.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class DymanicDefaultValueAttribute : Attribute
    {
    }

    public interface IDefaultValueProvider
    {
        Type TargetType { get; }

        object GetDefaultValue();
    }

    public interface IUserSettings
    {
        T GetSettingObject<T>();
    }

    public interface ISettingsService : IUserSettingsObjectProvider, IUserSettings
    {
        event EventHandler SettingsChanged;

        void RegisterSolutionSharedSettingObjectTypes(IEnumerable<Type> types);

        void RegisterUserSettingObjectTypes(IEnumerable<Type> types);

        void RegisterSolutionUserSettingObjectTypes(IEnumerable<Type> types);

        void RegisterProjectSettingObjectTypes(IEnumerable<Type> types);

        void RegisterDefaultValueProvider(FieldInfo field, IDefaultValueProvider provider);
    }

    public static class SettingsFileName
    {
        public const string CSharpCodeStyleSettingsFileName = "C#CodeStyles";
    }
}
