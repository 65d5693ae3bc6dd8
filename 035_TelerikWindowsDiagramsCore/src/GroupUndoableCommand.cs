/*
 * Groups a set of items through a group service in an undoable way. Execute creates the group and
 * keeps it, Undo ungroups it, and Redo groups the same items again.
 */
namespace Telerik.Windows.Diagrams.Core
{
    public class GroupUndoableCommand : GraphCommandBase
    {
        private readonly IGroupService service;
        private readonly IGroupable[] items;
        private string groupName;
        /// <summary>
        /// Null until Execute runs; Undo depends on it being set.
        /// </summary>
        private IGroup group;

        public GroupUndoableCommand(IGroupService service, string groupName, IGroupable[] items)
            : base("Group")
        {
            this.groupName = groupName;
            this.items = items;
            this.service = service;
        }

        public IGroup Group
        {
            get
            {
                return this.group;
            }
        }

        public override void Execute(object state = null)
        {
            this.group = this.service.Group(this.groupName, this.items);
            // Saves the returned group's name, so that Redo asks the service for that same name
            // again.
            this.groupName = this.group.Name;
        }

        public override void Redo()
        {
            this.Execute();
        }

        public override void Undo(object state = null)
        {
            // Ungroups only the group created by the latest Execute.
            this.service.Ungroup(this.group);
        }
    }
}
