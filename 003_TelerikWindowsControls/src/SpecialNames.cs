/*
 * Pairs relative day words with their offsets in days from the current date: "Tomorrow" is 1 and
 * "Yesterday" is -1. Keys use the dictionary's default case-sensitive comparison.
 */
using System.Collections.Generic;

namespace Telerik.Windows.Controls
{
    internal static class SpecialNames
    {
        private static Dictionary<string, int> specialNamesSpecification = new Dictionary<string, int>
        {
            { "Today", 0 },
            { "Tomorrow", 1 },
            { "Yesterday", -1 },
        };

        public static Dictionary<string, int> SpecialNamesSpecification
        {
            get
            {
                return specialNamesSpecification;
            }
        }
    }
}
