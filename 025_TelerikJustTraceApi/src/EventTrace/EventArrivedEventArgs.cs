namespace Telerik.JustTrace.Api.EventTrace
{
	using System;

	/// <summary>
	/// Provides data for an event which is raised in an event provider when an event arrives from trace session.
	/// </summary>
	public sealed class EventArrivedEventArgs : EventArgs
	{
		private readonly ushort opcode;
		private ushort taskId;
		private readonly uint processId;
		private readonly Guid category;
		private readonly PropertyBag properties;
		private readonly Exception error;

		/// <summary>
		/// Used to report a failure: all ids are zero, the category is Guid.Empty and the property
		/// bag is empty.
		/// </summary>
		internal EventArrivedEventArgs(Exception error)
			: this(0, 0, 0, Guid.Empty, new PropertyBag())
		{
			this.error = error;
		}

		public EventArrivedEventArgs(ushort opcode, ushort taskId, uint processId, Guid category, PropertyBag properties)
		{
			this.opcode = opcode;
			this.taskId = taskId;
			this.processId = processId;
			this.category = category;
			this.properties = properties;
		}

		/// <summary>
		/// Opcode associated with the event generation point in code.
		/// </summary>
		public ushort Opcode
		{
			get { return this.opcode; }
		}

		/// <summary>
		/// The only mutable field, so the task id can be changed after the event is created.
		/// </summary>
		public ushort TaskId
		{
			get { return this.taskId; }
			set { this.taskId = value; }
		}

		/// <summary>
		/// The category in which the tasktype belongs.
		/// </summary>
		public Guid Category
		{
			get { return this.category; }
		}

		/// <summary>
		/// The Process which generated this event
		/// </summary>
		public uint ProcessId
		{
			get { return this.processId; }
		}

		/// <summary>
		/// The properties defined for this event.
		/// </summary>
		public PropertyBag Properties
		{
			get { return this.properties; }
		}

		public Exception Error
		{
			get { return this.error; }
		}
    }
}
