/*
 * Exception for a snapshot that cannot be parsed; the message and the inner exception are both
 * optional.
 */
using System;

namespace Telerik.JustTrace.Api.Data.FileSnapshot
{
    public class SnapshotLoadingFailedException : Exception
    {
        public SnapshotLoadingFailedException(
            string message = "Inconsistent snapshot version. Snapshot cannot be parsed.", Exception inner = null)
            : base(message, inner)
        {

        }
    }
}
