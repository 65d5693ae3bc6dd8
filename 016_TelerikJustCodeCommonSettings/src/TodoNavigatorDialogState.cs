/*
 * Saved state of the to-do navigator dialog: grouping and filter names, plus a map from each
 * pattern to a nullable checked flag.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Telerik.JustCode.Settings;
using Telerik.JustCode.Settings.UI;

namespace Telerik.JustCode.CommonSettings
{
    [DataContract(Namespace = "")]
    public class ToDoNavigatorDialogState
    {
        /// <summary>
        /// The bool? values allow three states per pattern: checked, unchecked, or null.
        /// </summary>
        private Dictionary<string, bool?> patternsToChecked;

        [DataMember]
        public string GroupDescriptorName { get; set; }

        [DataMember]
        public string FilterName { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public Dictionary<string, bool?> PatternsToChecked
        {
            // The getter creates an empty map on first read, so callers never get null from it.
            // This holds even after the setter was given null or deserialization left the field
            // unset.
            get
            {
                if (this.patternsToChecked == null)
                {
                    this.patternsToChecked = new Dictionary<string, bool?>();
                }
                return this.patternsToChecked;
            }
            set
            {
                this.patternsToChecked = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ToDoNavigatorDialogState" /> class.
        /// </summary>
        public ToDoNavigatorDialogState()
        {
            // Both names start empty rather than null for instances built by this constructor.
            this.GroupDescriptorName = string.Empty;
            this.FilterName = string.Empty;
        }
    }
}
