using System;

namespace Telerik.JustCode.CodeStyleSettings
{
    /// <summary>
    /// Members marked with this attribute will be ignored by the UI.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class IgnoreInUIAttribute : Attribute
    {
    }
}
