/*
 * Pairs a call tree node with the header of the snapshot it belongs to, so both travel together as
 * one read-only object. It keeps the references it is given and does no checks, so either may be
 * null.
 */
namespace Telerik.JustTrace.Api.Data
{
    public class NodeDescriptor
    {
        readonly HeaderInfo snapshotHeader;
        readonly Telerik.JustTrace.Api.Data.CallTreeNode node;

        public NodeDescriptor(HeaderInfo snapshotHeader, Telerik.JustTrace.Api.Data.CallTreeNode node)
        {
            this.snapshotHeader = snapshotHeader;
            this.node = node;
        }

        public HeaderInfo SnapshotHeader
        {
            get { return this.snapshotHeader; }
        }

        public Telerik.JustTrace.Api.Data.CallTreeNode Node
        {
            get { return this.node; }
        }
    }
}
