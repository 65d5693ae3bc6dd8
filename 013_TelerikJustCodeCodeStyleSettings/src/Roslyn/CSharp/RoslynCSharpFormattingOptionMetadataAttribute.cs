/*
 * Marks a field or property with a Roslyn option's feature and name, with the container always set
 * to CSharpFormattingOptions, whose static option properties the base lookup scans.
 */
using System;
using Microsoft.CodeAnalysis.CSharp.Formatting;

namespace Telerik.JustCode.CodeStyleSettings.Roslyn.CSharp
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class RoslynCSharpFormattingOptionMetadataAttribute : RoslynOptionMetadataAttribute
    {
        #region Hides Base Editor Properties

        /// <summary>
        /// This get-only hiding property keeps the container from being set as a named attribute
        /// argument.
        /// </summary>
        public new Type OptionContainerType => base.OptionContainerType;

        #endregion

        #region Ctor

        public RoslynCSharpFormattingOptionMetadataAttribute()
            : this(null, null)
        {
        }

        public RoslynCSharpFormattingOptionMetadataAttribute(string feature, string name)
            : base(feature, name, typeof(CSharpFormattingOptions))
        {
        }

        #endregion
    }
}
