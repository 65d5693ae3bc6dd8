/*
 * Saved state of a find-results dialog: the names of its last grouping and filter, serialized as a
 * data contract with an empty namespace.
 */
using System.Runtime.Serialization;
using Telerik.JustCode.Settings;
using Telerik.JustCode.Settings.UI;

namespace Telerik.JustCode.CommonSettings
{
    [DataContract(Namespace = "")]
    public class FindResultsDialogState
    {
        [DataMember]
        public string GroupDescriptorName { get; set; }

        [DataMember]
        public string FilterName { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FindResultsDialogState" /> class.
        /// </summary>
        public FindResultsDialogState()
        {
            // Instances built by this constructor start with empty names rather than null.
            this.GroupDescriptorName = string.Empty;
            this.FilterName = string.Empty;
        }		
    }
}
