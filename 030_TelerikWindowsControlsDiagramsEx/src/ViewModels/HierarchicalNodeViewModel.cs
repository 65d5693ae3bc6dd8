using System.Collections.ObjectModel;

namespace Telerik.Windows.Controls.Diagrams.Extensions.ViewModels
{
    /// <summary>
    /// A node with child nodes, which <see cref="HierarchicalGraphSourceConverter"/> turns into parent-to-child links.
    /// </summary>
    public class HierarchicalNodeViewModel : ViewModelBase
    {
        private readonly ObservableCollection<HierarchicalNodeViewModel> children = new ObservableCollection<HierarchicalNodeViewModel>();

        public ObservableCollection<HierarchicalNodeViewModel> Children
        {
            get { return this.children; }
        }
    }
}
