using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;

namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    /// <summary>
    /// Creates nodes and links collections from a hierarchical collection
    /// </summary>
    public class HierarchicalGraphSourceConverter : IValueConverter
    {
        /// <summary>
        /// Converts the specified value to a nodes and links collection.
        /// </summary>
        /// <param name="value">Collection of root instances.</param>
        /// <param name="targetType">Not used.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>Object containing populated lists of nodes and links.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A new graph source is built on every call. A null or non-enumerable value yields an
            // empty one.
            var graphSource = new GraphSourceBase<HierarchicalNodeViewModel, LinkViewModelBase<HierarchicalNodeViewModel>>();
            {
                IEnumerable nodesCollection = value as IEnumerable;
                if (nodesCollection != null)
                {
                    // The foreach casts each element, so an element that is not a
                    // HierarchicalNodeViewModel throws InvalidCastException.
                    foreach (HierarchicalNodeViewModel node in nodesCollection)
                    {
                        PopulateGraphSource(node, graphSource);
                    }
                }
            }
            return graphSource;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Depth-first walk: adds the node, then one parent-to-child link per child, then recurses.
        /// Children must form a tree. A node reachable through several parents is added once per
        /// path, and a cycle never terminates.
        /// </summary>
        private void PopulateGraphSource(HierarchicalNodeViewModel node, GraphSourceBase<HierarchicalNodeViewModel, LinkViewModelBase<HierarchicalNodeViewModel>> graphSource)
        {
            {
                graphSource.AddNode(node);
                foreach (HierarchicalNodeViewModel child in node.Children)
                {
                    LinkViewModelBase<HierarchicalNodeViewModel> link = new LinkViewModelBase<HierarchicalNodeViewModel>(node, child);
                    {
                        graphSource.AddLink(link);
                        this.PopulateGraphSource(child, graphSource);
                    }
                }
            }
        }
    }
}
