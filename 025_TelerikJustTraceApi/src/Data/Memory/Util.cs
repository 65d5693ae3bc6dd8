/*
 * Supplies a ForEach extension that runs an action on each item of any sequence, in enumeration
 * order.
 */
using System;
using System.Collections.Generic;
using Telerik.JustTrace.Util;
namespace Telerik.JustTrace.Api.Data.Memory
{
	public static class Util
	{
        /// <summary>
        /// Both arguments are checked before enumeration starts, so a null action throws without
        /// touching the sequence.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> collection, Action<T> action)
        {
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }
            foreach (T item in collection)
            {
                action(item);
            }
        }
	}
}
