using System;

namespace Telerik.JustTrace.Api
{
	/// <summary>
	/// Basic mutable tuple class.
	/// </summary>
	/// <remarks>
	/// Tuple class in .NET Framework 4.0 can be deserialized and it
	/// is immutable. Thus we need our own mutable tuple class. The
	/// naming of the class is done the same way as the standard
	/// tuple class.
	/// </remarks>
	internal class MutableTuple : IDisposable
	{
		/// <summary>
		/// A basic tuple.
		/// </summary>
		/// <param name="item"></param>
		public MutableTuple(object item)
		{
			Item = item;
		}

		#region IMutableTuple<T1> Members

		/// <summary>
		/// Gets/sets first item in tuple.
		/// </summary>
		public object Item
		{
			get;
			set;
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Only drops the reference to the item; the item itself is not disposed.
		/// </summary>
		public void Dispose()
		{
			Item = null;
		}
		#endregion
	}
}
