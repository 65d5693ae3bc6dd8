/*
 * Ungroups several groups in one undoable step. The constructor saves each group's current items,
 * so Undo rebuilds every group with the members it had when the command was created, even if they
 * change later.
 */
using System.Collections.Generic;
using System.Linq;

namespace Telerik.Windows.Diagrams.Core
{
    public class UngroupUndoableCommand : GraphCommandBase
    {
        private readonly IGroupService service;
        /// <summary>
        /// Snapshot of each group's members, taken at construction. A group passed twice makes
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        private readonly Dictionary<IGroup, IGroupable[]> groupsMap = new Dictionary<IGroup, IGroupable[]>();

        public UngroupUndoableCommand(IGroupService service, IGroup[] groups)
            : base("Ungroup")
        {
            groups.ForEach(g => this.groupsMap.Add(g, g.Items.ToArray()));

            this.service = service;
        }

        public override void Execute(object state = null)
        {
            // All groups are ungrounded with a single service call.
            this.service.Ungroup(this.groupsMap.Keys.ToArray());
        }

        public override void Redo()
        {
            this.Execute(null);
        }

        public override void Undo(object state = null)
        {
            // Each original group object is regrouped with its saved items.
            this.groupsMap.Keys.ForEach(g => service.Group(g, groupsMap[g]));
        }
    }
}
