/*
 * An observable list of arbitrary objects. Its string indexer finds IDiagramItem entries by Name,
 * and it re-raises every change through its own CollectionChanged event after the base
 * notification.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Telerik.Windows.Diagrams.Core
{
    public sealed class DiagramItemCollection : ObservableCollection<object>
    {
        public new event NotifyCollectionChangedEventHandler CollectionChanged;

        public object this[string name]
        {
            get
            {
                // Entries that are not IDiagramItem are skipped; SingleOrDefault throws if two
                // items share the name.
                return this.OfType<IDiagramItem>().SingleOrDefault(i => i.Name == name);
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);

            if (this.CollectionChanged != null)
            {
                this.CollectionChanged(this, e);
            }
        }
    }
}
