/*
 * Holds the print dialog's state: available print queues, page orientations and the page sizes of
 * the chosen queue, along with the current selection of each. Construction fills the lists and
 * picks defaults in a fixed order. Choosing a queue rebuilds the page-size list from that queue's
 * capabilities and reselects its default size. Changes to size or orientation raise
 * PrintSettingsChanged, which stays silent while the constructor runs. The chosen values feed a
 * PrintTicket and a page Size in device-independent units, and the selected queue merges and
 * validates tickets.
 */
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Windows;
namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    internal class PrintSettingsViewModel : Telerik.Windows.Controls.ViewModelBase
    {
        /// <summary>
        /// Readonly, yet the constructor flips it true and then false; afterwards it stays false
        /// for the object's lifetime.
        /// </summary>
        private readonly bool isInitializationInProgress;

        private IEnumerable<PrintQueue> printQueues;
        private IEnumerable<PageOrientation> pageOrientations;
        private IEnumerable<PageMediaSize> pageSizes;
        private PrintQueue selectedPrintQueue;
        private PageOrientation selectedPageOrientation;
        private PageMediaSize selectedPageSize;

        /// <summary>
        /// Order matters: the queue must be chosen before orientation, because setting
        /// SelectedPrintQueue triggers page-size loading. The flag silences the SelectedPageSize
        /// and SelectedPageOrientation setters so they don't each raise PrintSettingsChanged along
        /// the way.
        /// </summary>
        internal PrintSettingsViewModel()
        {
            isInitializationInProgress = true;
            PreparePrintQueues();
            SelectDefaultPrintQueue();
            PreparePageOrientations();
            SelectDefaultPageOrientation();
            isInitializationInProgress = false;
            OnPrintSettingsChanged();
        }

        internal event System.EventHandler PrintSettingsChanged;

        public IEnumerable<PrintQueue> PrintQueues
        {
            get
            {
                if (printQueues == null)
                {
                    printQueues = Enumerable.Empty<PrintQueue>();
                }

                // Sorts on every read, so callers get a fresh name-ordered sequence each time
                // while the stored list keeps server order.
                return printQueues.OrderBy(c => c.Name);
            }
            private set
            {
                if (printQueues != value)
                {
                    printQueues = value;
                    OnPropertyChanged("PrintQueues");
                }
            }
        }

        public PrintQueue SelectedPrintQueue
        {
            get { return selectedPrintQueue; }
            set
            {
                // Swapping queues raises no PrintSettingsChanged directly; the event fires only if
                // the reselected default page size differs from the previous one.
                if (selectedPrintQueue != value)
                {
                    selectedPrintQueue = value;
                    OnPropertyChanged("SelectedPrintQueue");
                    PreparePageSizesForQ();
                    SelectDefaultPageSizeForQ();
                }
            }
        }

        public IEnumerable<PageOrientation> PageOrientations
        {
            get
            {
                if (pageOrientations == null)
                {
                    pageOrientations = Enumerable.Empty<PageOrientation>();
                }
                return pageOrientations;
            }
            private set
            {
                // Compares by reference, so assigning any new sequence raises PropertyChanged even
                // when its contents match.
                if (pageOrientations != value)
                {
                    pageOrientations = value;
                    OnPropertyChanged("PageOrientations");
                }
            }
        }

        public PageOrientation SelectedPageOrientation
        {
            get
            {
                return selectedPageOrientation;
            }
            set
            {
                if (selectedPageOrientation != value)
                {
                    selectedPageOrientation = value;
                    OnPropertyChanged("SelectedPageOrientation");
                    OnPrintSettingsChanged();
                }
            }
        }

        public IEnumerable<PageMediaSize> PageSizes
        {
            get
            {
                if (pageSizes == null)
                {
                    pageSizes = Enumerable.Empty<PageMediaSize>();
                }
                return pageSizes;
            }
            private set
            {
                if (pageSizes != value)
                {
                    pageSizes = value;
                    OnPropertyChanged("PageSizes");
                }
            }
        }

        public PageMediaSize SelectedPageSize
        {
            get { return selectedPageSize; }
            set
            {
                if (selectedPageSize != value)
                {
                    selectedPageSize = value;
                    OnPropertyChanged("SelectedPageSize");
                    OnPrintSettingsChanged();
                }
            }
        }

        /// <summary>
        /// Returns the page in device-independent units, with the orientation applied. Example: a
        /// 800 x 1100 size gives (800, 1100) in Portrait and (1100, 800) in Landscape. With no
        /// selected size, or a size lacking either dimension, the result is Size.Empty.
        /// </summary>
        internal Size ActualSelectedPageSize
        {
            get
            {
                Size size = Size.Empty;

                if (SelectedPageSize != null && SelectedPageSize.Width.HasValue && SelectedPageSize.Height.HasValue)
                {
                    // A size with a dimension the printer does not report leaves the result as
                    // Size.Empty instead of throwing.
                    double width = SelectedPageSize.Width ?? Size.Empty.Width;
                    double height = SelectedPageSize.Height ?? Size.Empty.Height;

                    if (SelectedPageOrientation == PageOrientation.Portrait)
                    {
                        // this ensures that the first coordinate is the width and the second is the height
                        size = new Size(System.Math.Min(width, height), System.Math.Max(width, height));
                    }
                    else
                    {
                        // this ensures that the first coordinate is the width and the second is the height
                        size = new Size(System.Math.Max(width, height), System.Math.Min(width, height));
                    }
                }

                return size;
            }
        }

        /// <summary>
        /// Builds a ticket from the current selections only, always single-sided; a null
        /// SelectedPageSize passes through unchanged.
        /// </summary>
        internal PrintTicket GetPrintTicket()
        {
            return new PrintTicket
            {
                PageMediaSize = SelectedPageSize,
                PageOrientation = this.SelectedPageOrientation,
                Duplexing = Duplexing.OneSided
            };
        }

        /// <summary>
        /// With no queue selected, originalTicket comes back as is and modificationTicket is
        /// ignored; otherwise the queue's validated merge result is returned.
        /// </summary>
        internal PrintTicket MergeAndValidatePrintTicket(PrintTicket originalTicket, PrintTicket modificationTicket)
        {
            PrintTicket ticketToReturn = originalTicket;

            if (SelectedPrintQueue != null)
            {
                ticketToReturn = SelectedPrintQueue.MergeAndValidatePrintTicket(originalTicket, modificationTicket).ValidatedPrintTicket;
            }

            return ticketToReturn;
        }

        private void PreparePrintQueues()
        {
            LocalPrintServer localPrintServer = new LocalPrintServer();
            // Lists both queues installed on this machine and connected network queues.
            EnumeratedPrintQueueTypes[] queueTypes = new EnumeratedPrintQueueTypes[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections };

            // ToList fixes the enumeration once, so the sorting getter never queries the print
            // server again.
            this.PrintQueues = localPrintServer.GetPrintQueues(queueTypes).ToList(); 
        }

        private void SelectDefaultPrintQueue()
        {
            // If no default queue exists, or none in the list matches its FullName, the selection
            // becomes null, which leaves PageSizes empty.
            string defaultQueueFullName = LocalPrintServer.GetDefaultPrintQueue() != null ? LocalPrintServer.GetDefaultPrintQueue().FullName : string.Empty;
            this.SelectedPrintQueue = PrintQueues.FirstOrDefault(q => q.FullName.Equals(defaultQueueFullName));
        }

        private void PreparePageOrientations()
        {
            // Landscape comes first, which makes it the default that SelectDefaultPageOrientation
            // picks.
            this.PageOrientations = new List<PageOrientation>{ PageOrientation.Landscape, PageOrientation.Portrait }; 
        }

        private void SelectDefaultPageOrientation()
        {
            this.SelectedPageOrientation = PageOrientations.FirstOrDefault();
        }

        private void PreparePageSizesForQ()
        {
            if (SelectedPrintQueue != null)
            {
                try
                {
                    PrintCapabilities printCapabilities = SelectedPrintQueue.GetPrintCapabilities();
                    // Sizes are ordered by the nullable PageMediaSizeName enum value, so entries
                    // with no name sort before named ones.
                    this.PageSizes = printCapabilities.PageMediaSizeCapability.ToList().OrderBy(c => c.PageMediaSizeName);
                }
                catch (PrintQueueException)
                {
                    // A queue that fails to report capabilities yields an empty list instead of
                    // propagating the exception.
                    PageSizes = Enumerable.Empty<PageMediaSize>();
                }
            }
            else
            {
                PageSizes = Enumerable.Empty<PageMediaSize>();
            }
        }

        private void SelectDefaultPageSizeForQ()
        {
            if (SelectedPrintQueue != null && SelectedPrintQueue.DefaultPrintTicket != null && SelectedPrintQueue.DefaultPrintTicket.PageMediaSize != null)
            {
                PageMediaSizeName? defaultName = SelectedPrintQueue.DefaultPrintTicket.PageMediaSize.PageMediaSizeName;
                // Picks the first listed size whose name matches the queue's default ticket; if
                // none matches, the selection becomes null.
                SelectedPageSize = PageSizes.FirstOrDefault(size => size.PageMediaSizeName == defaultName);
            }
            else
            {
                SelectedPageSize = null;
            }
        }

        private void OnPrintSettingsChanged()
        {
            // Raised only after construction finishes, and only when a handler is attached.
            if (this.PrintSettingsChanged != null && !isInitializationInProgress)
            {
                this.PrintSettingsChanged(this, System.EventArgs.Empty);
            }
        }
    }
}
