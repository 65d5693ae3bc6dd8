/*
 * Extension helpers that treat WrapStyle as bit flags: they test and clear bits, classify a style
 * as unconditional wrapping, and list its matching values as text.
 */
using System;
using System.Linq;
using System.Text;
using Telerik.JustCode.Utils;

namespace Telerik.JustCode.CodeStyleSettings.Common
{
    public static class WrapStyleExtensions
    {
        public static bool HasFlag(this WrapStyle item, WrapStyle query)
        {
            // True only when every bit of query is also set in item, so a zero query always
            // matches.
            return ((item & query) == query);
        }

        public static WrapStyle ClearFlag(this WrapStyle item, WrapStyle flag)
        {
            return item & ~flag;
        }

        public static bool IsWrapAlways(this WrapStyle item)
        {
            // A style that combines Wrap with All or with WhenNeeded does not count.
            return item.HasFlag(WrapStyle.Wrap) && !item.HasFlag(WrapStyle.All) && !item.HasFlag(WrapStyle.WhenNeeded);
        }

        public static bool IsWrapAllAlways(this WrapStyle item)
        {
            return item.HasFlag(WrapStyle.All) && !item.HasFlag(WrapStyle.WhenNeeded);
        }

        public static string ToFlagsString(this WrapStyle item)
        {
            StringBuilder sb = new StringBuilder();
            // Each matching value is written as "Name |", which leaves a trailing separator and
            // gives an empty string when nothing matches.
            foreach (WrapStyle value in EnumHelper.GetValues<WrapStyle>())
            {
                if (item.HasFlag(value))
                    sb.AppendFormat("{0} |", Enum.GetName(typeof(WrapStyle), value));
            }
            return sb.ToString();
        }

    }
}
