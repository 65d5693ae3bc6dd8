/*
 * Immutable pair of an event category GUID and an event type, set in the constructor. It has no
 * equality override, so two equal pairs remain distinct objects.
 */
using System;

namespace Telerik.JustTrace.Api.EventTrace
{
    public class FullEventDescriptor
    {
        private readonly Guid category;
        private readonly int eventType;

        public FullEventDescriptor(Guid category, int eventType)
        {
            this.category = category;
            this.eventType = eventType;
        }

        public Guid Category
        {
            get { return this.category; }
        }

        public int EventType
        {
            get { return this.eventType; }
        }
    }
}
