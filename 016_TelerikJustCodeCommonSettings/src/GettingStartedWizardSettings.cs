/*
 * Records which getting-started wizard version was last shown, separately for each major Visual
 * Studio version number, and decides from that whether to show it again. The map is the only
 * serialized member and is left out of the output while it is null. The two setters create it on
 * first write. The two readers treat a missing map or missing key as never shown: ShouldShow
 * returns true and the getter returns -1.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Telerik.JustCode.Settings;
using Telerik.JustCode.Settings.UI;

namespace Telerik.JustCode.CommonSettings
{
    [DataContract(Namespace = "")]
    public class GettingStartedWizardSettings
    {
        /// <summary>
        /// The wizard keeps showing until the stored value equals this. Raising it to 2 makes every
        /// stored 1 stale, so the wizard shows again.
        /// </summary>
        public const int CurrentGettingStartedWizardVersion = 1;

        #region Fields

        [DataMember(EmitDefaultValue = false)]
        private IDictionary<int, int> lastShownGSWVersionPerVSVersion;

        #endregion

        /// <summary>
        /// Seeds keys 8 to 11 with -1, the same "never shown" value the getter returns for absent
        /// keys. It does nothing if the map already exists.
        /// </summary>
        private void CreateGSWData()
        {
            if (this.lastShownGSWVersionPerVSVersion == null)
            {
                this.lastShownGSWVersionPerVSVersion = new Dictionary<int, int>();
                this.lastShownGSWVersionPerVSVersion[8] = -1;
                this.lastShownGSWVersionPerVSVersion[9] = -1;
                this.lastShownGSWVersionPerVSVersion[10] = -1;
                this.lastShownGSWVersionPerVSVersion[11] = -1;
            }
        }

        public bool ShouldShowGettingStartedWizard(int majorVSVersion)
        {
            if (this.lastShownGSWVersionPerVSVersion == null || !this.lastShownGSWVersionPerVSVersion.ContainsKey(majorVSVersion))
            {
                return true;
            }

            // Any stored value other than the current one gives true. For example, -1 or 0 gives
            // true, 1 gives false, and a stored 2 also gives true.
            return (this.lastShownGSWVersionPerVSVersion[majorVSVersion] == CurrentGettingStartedWizardVersion) ? false : true;
        }

        public int GetLastShownGettingStartedWizardVersion(int majorVSVersion)
        {
            if (this.lastShownGSWVersionPerVSVersion == null || !this.lastShownGSWVersionPerVSVersion.ContainsKey(majorVSVersion))
            {
                return -1;
            }

            return this.lastShownGSWVersionPerVSVersion[majorVSVersion];
        }

        public void SetLastShownGettingStartedWizardVersion(int majorVSVersion, int lastShownVersion)
        {
            if (this.lastShownGSWVersionPerVSVersion == null)
            {
                CreateGSWData();
            }

            // The indexer adds the key if absent, so versions outside 8 to 11 are accepted too.
            this.lastShownGSWVersionPerVSVersion[majorVSVersion] = lastShownVersion;
        }

        public void SetLastShownGettingStartedWizardVersionToCurrent(int majorVSVersion)
        {
            if (this.lastShownGSWVersionPerVSVersion == null)
            {
                CreateGSWData();
            }

            this.lastShownGSWVersionPerVSVersion[majorVSVersion] = CurrentGettingStartedWizardVersion;
        }
    }
}
