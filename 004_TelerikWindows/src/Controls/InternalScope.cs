/*
 * Reports IsActive as true from construction until Dispose, so a using block can mark a span of
 * work.
 */
using System;

namespace Telerik.Windows.Controls
{
    internal class InternalScope : IDisposable
    {
        public InternalScope()
        {
            this.IsActive = true;
        }

        internal bool IsActive { get; private set; }

        public void Dispose()
        {
            this.IsActive = false;
        }
    }
}
