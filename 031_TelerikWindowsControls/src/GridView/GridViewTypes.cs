using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// The visibility of the grid lines.
    /// </summary>
    public enum GridLinesVisibility
    {
        None,
        Horizontal,
        Vertical,
        Both
    }

    /// <summary>
    /// Whether and how the user can reorder columns.
    /// </summary>
    public enum ColumnReorderOptions
    {
        None,
        Reorder
    }

    /// <summary>
    /// How the rows follow the scroll bar thumb.
    /// </summary>
    public enum ScrollUpdateMode
    {
        RealTime,
        Deferred
    }
}

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>
    /// Where a data error is shown.
    /// </summary>
    [Flags]
    public enum GridViewValidationMode
    {
        None = 0,
        InViewMode = 1,
        InEditMode = 2,
        Default = InViewMode | InEditMode
    }

    /// <summary>
    /// How an edit ended.
    /// </summary>
    public enum GridViewEditAction
    {
        Commit,
        Cancel
    }

    /// <summary>
    /// The kind of edit operation.
    /// </summary>
    public enum GridViewEditOperationType
    {
        Edit,
        Insert
    }

    /// <summary>
    /// The unit an edit is committed or cancelled for.
    /// </summary>
    public enum GridViewEditingUnit
    {
        Cell,
        Row
    }

    /// <summary>
    /// The user actions that start a cell edit.
    /// </summary>
    [Flags]
    public enum GridViewEditTriggers
    {
        None = 0,
        CellClick = 1,
        CurrentCellClick = 2,
        TextInput = 4,
        F2 = 8,
        Default = CurrentCellClick | TextInput | F2
    }

    /// <summary>
    /// The row kinds a property change is propagated to.
    /// </summary>
    [Flags]
    public enum UpdateTarget
    {
        None = 0,
        Rows = 1,
        Cells = 2
    }

    /// <summary>
    /// The kind of a group row item.
    /// </summary>
    public enum GroupRowType
    {
        GroupHeader,
        GroupFooter
    }

    /// <summary>
    /// How the column collection changed.
    /// </summary>
    public enum ColumnCollectionChangedAction
    {
        Add,
        Remove,
        Move,
        Reset
    }

    internal static class GridViewValidationModeExtensions
    {
        internal static bool IsGridViewValidationModeSet(this GridViewValidationMode mode, GridViewValidationMode flag)
        {
            return (mode & flag) == flag;
        }
    }

    /// <summary>
    /// What the grid's helpers ask of the owning data control.
    /// </summary>
    public interface IDataControl
    {
        bool IsInEditMode { get; }

        bool CanUserSelect { get; }
    }

    /// <summary>
    /// Finds the cell of an item and a column; the flat layout sets none (rows are found through the generator).
    /// </summary>
    internal interface ICellLocator
    {
    }

    /// <summary>
    /// The result of validating one cell.
    /// </summary>
    public class GridViewCellValidationResult
    {
        public string PropertyName { get; set; }

        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// A data error raised while editing.
    /// </summary>
    public class DataErrorEventArgs : RoutedEventArgs
    {
        public DataErrorEventArgs(Exception exception, RoutedEvent routedEvent)
            : base(routedEvent)
        {
            this.Exception = exception;
        }

        public Exception Exception { get; private set; }
    }

    /// <summary>
    /// Arguments of the Deleting event.
    /// </summary>
    public class GridViewDeletingEventArgs : RoutedEventArgs
    {
        public GridViewDeletingEventArgs(GridViewDataControl dataControl, IEnumerable<object> items)
        {
            this.DataControl = dataControl;
            this.Items = items;
        }

        public GridViewDataControl DataControl { get; private set; }

        public IEnumerable<object> Items { get; private set; }

        public bool Cancel { get; set; }
    }

    /// <summary>
    /// Arguments of the Deleted event.
    /// </summary>
    public class GridViewDeletedEventArgs : RoutedEventArgs
    {
        public GridViewDeletedEventArgs(GridViewDataControl dataControl, IEnumerable<object> items)
        {
            this.DataControl = dataControl;
            this.Items = items;
        }

        public GridViewDataControl DataControl { get; private set; }

        public IEnumerable<object> Items { get; private set; }
    }

    /// <summary>
    /// Arguments of the row events.
    /// </summary>
    public class RowEventArgs : RoutedEventArgs
    {
        public RowEventArgs(RoutedEvent routedEvent, object source, GridViewRowItem row)
            : base(routedEvent, source)
        {
            this.Row = row;
        }

        public GridViewRowItem Row { get; private set; }
    }

    /// <summary>
    /// Arguments of RowLoaded.
    /// </summary>
    public class RowLoadedEventArgs : EventArgs
    {
        public RowLoadedEventArgs(GridViewRowItem row, GridViewDataControl dataControl)
        {
            this.Row = row;
            this.DataControl = dataControl;
        }

        public GridViewRowItem Row { get; private set; }

        public GridViewDataControl DataControl { get; private set; }
    }

    /// <summary>
    /// Arguments of RowUnloaded.
    /// </summary>
    public class RowUnloadedEventArgs : RowLoadedEventArgs
    {
        public RowUnloadedEventArgs(GridViewRowItem row, GridViewDataControl dataControl)
            : base(row, dataControl)
        {
        }
    }

    /// <summary>
    /// Arguments of RowValidating.
    /// </summary>
    public class GridViewRowValidatingEventArgs : RoutedEventArgs
    {
        public GridViewRowValidatingEventArgs(GridViewRow row, IDictionary<string, object> oldValues, RoutedEvent routedEvent)
            : base(routedEvent, row)
        {
            this.Row = row;
            this.OldValues = oldValues;
            this.IsValid = true;
            this.ValidationResults = new List<GridViewCellValidationResult>();
        }

        public GridViewRow Row { get; private set; }

        public IDictionary<string, object> OldValues { get; private set; }

        public GridViewEditOperationType EditOperationType { get; set; }

        public bool IsValid { get; set; }

        public IList<GridViewCellValidationResult> ValidationResults { get; private set; }
    }

    /// <summary>
    /// Arguments of RowEditEnded.
    /// </summary>
    public class GridViewRowEditEndedEventArgs : RoutedEventArgs
    {
        public GridViewRowEditEndedEventArgs(GridViewRow row, object newData, RoutedEvent routedEvent, IDictionary<string, object> oldValues)
            : base(routedEvent, row)
        {
            this.Row = row;
            this.NewData = newData;
            this.OldValues = oldValues;
        }

        public GridViewRow Row { get; private set; }

        public object NewData { get; private set; }

        public IDictionary<string, object> OldValues { get; private set; }

        public GridViewEditAction EditAction { get; set; }

        public GridViewEditOperationType EditOperationType { get; set; }
    }

    /// <summary>
    /// Arguments of a cell edit end.
    /// </summary>
    public class GridViewCellEditEndedEventArgs : RoutedEventArgs
    {
        public GridViewCellEditEndedEventArgs(GridViewCell cell, GridViewEditAction editAction, RoutedEvent routedEvent)
            : base(routedEvent, cell)
        {
            this.Cell = cell;
            this.EditAction = editAction;
        }

        public GridViewCell Cell { get; private set; }

        public GridViewEditAction EditAction { get; private set; }
    }

    /// <summary>
    /// A change of the flattened group rows, relayed from the items.
    /// </summary>
    public class NotifyGroupCollectionChangedEventArgs : EventArgs
    {
        public NotifyGroupCollectionChangedEventArgs(NotifyCollectionChangedEventArgs itemsArgs)
        {
            this.ItemsArgs = itemsArgs;
        }

        public NotifyCollectionChangedEventArgs ItemsArgs { get; private set; }
    }

    /// <summary>
    /// A type test target for items made by dynamic projections; they get no per-property subscriptions.
    /// </summary>
    public abstract class DynamicClass
    {
    }

    /// <summary>
    /// Describes a child table of a hierarchical grid.
    /// </summary>
    public class TableDefinition
    {
        private readonly List<TableDefinition> childTableDefinitions = new List<TableDefinition>();

        public object DataSource { get; set; }

        public object Owner { get; set; }

        public RelationBase Relation { get; set; }

        public IList<TableDefinition> ChildTableDefinitions
        {
            get { return this.childTableDefinitions; }
        }

        /// <summary>
        /// Copies the data source, relation and child definitions of another definition.
        /// </summary>
        public void CopyPropertiesFrom(TableDefinition other)
        {
            this.DataSource = other.DataSource;
            this.Relation = other.Relation;
            this.childTableDefinitions.Clear();
            this.childTableDefinitions.AddRange(other.ChildTableDefinitions);
        }
    }

    /// <summary>
    /// Resolves the child items of a parent item.
    /// </summary>
    public abstract class RelationBase
    {
        public string Name { get; set; }

        public bool IsSelfReference { get; set; }

        public abstract object GetDataSource(object context, DataItemCollection parentItems);
    }

    /// <summary>
    /// A relation that reads the child items from a property of the parent item.
    /// </summary>
    public class PropertyRelation : RelationBase
    {
        public PropertyRelation()
        {
        }

        public PropertyRelation(string parentPropertyName)
        {
            this.ParentPropertyName = parentPropertyName;
        }

        public string ParentPropertyName { get; set; }

        public override object GetDataSource(object context, DataItemCollection parentItems)
        {
            if (context == null || string.IsNullOrEmpty(this.ParentPropertyName))
            {
                return null;
            }

            var property = System.ComponentModel.TypeDescriptor.GetProperties(context)[this.ParentPropertyName];
            return property != null ? property.GetValue(context) : null;
        }
    }
}
