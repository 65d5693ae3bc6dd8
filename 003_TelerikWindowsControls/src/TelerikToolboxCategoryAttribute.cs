using System;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Specifies the toolbox category of a control.
    /// </summary>
#if WPF
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
#else
    [AttributeUsage(System.AttributeTargets.All, AllowMultiple = false)]
#endif

    public sealed class TelerikToolboxCategoryAttribute : Attribute
    {
        private readonly string toolboxCategory;

        /// <summary>
        /// Initializes a new instance of the TelerikToolboxCategoryAttribute class.
        /// </summary>
        /// <param name="toolboxCategory">The toolbox category.</param>
        public TelerikToolboxCategoryAttribute(string toolboxCategory)
        {
            this.toolboxCategory = toolboxCategory;
        }

        /// <summary>
        /// Gets the toolbox category.
        /// </summary>
        public string ToolboxCategory
        {
            get
            {
                return this.toolboxCategory;
            }
        }
    }

    /// <summary>
    /// Defines values used as Toolbox Categories.
    /// </summary>
    public class ToolboxCategoryAttribute
    {
        /// <summary>
        /// The Input category.
        /// </summary>
        public const string Input = "Input";
    }
}
