/*
 * Abstract base for masked inputs split into sections, holding a lazily created section list that
 * subclasses reposition and lookups search by position.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Automation.Peers;
using Telerik.Windows.Controls.MaskedInput.Sections;
using Telerik.Windows.Input;

namespace Telerik.Windows.Controls
{
    public abstract class RadMaskedSectionBase : RadMaskedInputBase
    {
        private ObservableCollection<SectionInfo> sections;

        /// <summary>
        /// Created on first access, so callers never receive null.
        /// </summary>
        internal ObservableCollection<SectionInfo> Sections
        {
            get
            {
                if (sections == null)
                {
                    sections = new ObservableCollection<SectionInfo>();
                }

                return this.sections;
            }
        }

        internal SectionInfo GetSectionFromIndex(int position)
        {
            // A position one before a section's start still matches, e.g. position 3 finds a
            // section spanning 4–6; the first match in list order wins, and null means no match.
            var section = this.Sections.Where(x => x.StartPosition <= position + 1 && x.EndPosition >= position).FirstOrDefault();
            return section;
        }

        protected abstract void RefreshSectionPositions();
    }
}
