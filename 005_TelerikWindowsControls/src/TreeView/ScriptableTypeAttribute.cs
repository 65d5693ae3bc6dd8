namespace Telerik.Windows.Controls
{
    using System;

    /// <summary>
    /// Marks a type whose members may be reached from script.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ScriptableTypeAttribute : Attribute
    {
    }
}

namespace Telerik.Windows.Controls.Local
{
}
