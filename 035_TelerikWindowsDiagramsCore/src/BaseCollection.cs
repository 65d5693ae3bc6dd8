using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Telerik.Windows.Diagrams.Core
{
	/// <summary>
	/// Implements a collection with some observer capabilities.
	/// </summary>
	/// <typeparam name="T">Item type.</typeparam>
	public class BaseCollection<T> : ObservableCollection<T> 
	{     
		/// <summary>
		/// Items passed here are added without raising ItemAdded, Cleared or the other custom
		/// events, whatever the default; the base collection still raises CollectionChanged for
		/// each one.
		/// </summary>
		public BaseCollection(IEnumerable<T> collection)
		{
			// A null source is rejected before anything is added, so the collection is never left
			// partly filled from a null sequence.
			if (collection == null) 
				throw new ArgumentNullException("collection");

			// The sequence is copied with ToList first, so it is enumerated once even if it is
			// lazy.
			collection.ToList().ForEach(i => this.Add(i, false));
		}

		public BaseCollection()
		{

		}

		/// <summary>
		/// Passing false makes the one-argument Add, Clear, Insert and Remove stay silent on the
		/// custom events; the overloads taking a raise flag still decide per call.
		/// </summary>
		public BaseCollection(bool raiseEventsByDefault)
		{
			this.raiseEventsByDefault = raiseEventsByDefault;
		}

		
		/// <summary>
		/// Triggered after the collection has been cleared.
		/// </summary>
        public event EventHandler Cleared;

    
		/// <summary>
		/// Triggered after an item has been added to the collection.
		/// </summary>
        public event EventHandler<GenericEventArgs<T>> ItemAdded;

  
		/// <summary>
		/// Triggered after an item has been inserted in the collection.
		/// </summary>
        public event EventHandler<GenericEventArgs<T>> ItemInserted;

	
		/// <summary>
		/// Triggered after an item has been removed from the collection.
		/// </summary>
        public event EventHandler<GenericEventArgs<T>> ItemRemoved;

        /// <summary>
        /// Defaults to true, so the parameterless and copying constructors raise the custom events
        /// from the one-argument methods.
        /// </summary>
        private readonly bool raiseEventsByDefault = true;

		
        /// <summary>
		/// Adds an item to the collection.
		/// </summary>
		/// <param name="item">An item to be added in the collection.</param>
        public void Add(T item)
        {
            this.Add(item, raiseEventsByDefault);
        }

		/// <summary>
		/// Adds an item to the collection.
		/// </summary>
		/// <param name="item">An item to be added in the collection.</param>
		/// <param name="raise"><c>true</c> to trigger events.</param>
        public void Add(T item, bool raise)
        {
            // The custom event is raised only after the base change, so handlers always see the
            // item already in place.
            base.Add(item);

            if (raise)
                this.RaiseAdding(item);
        }

		/// <summary>
		/// Removes all items from a collection.
		/// </summary>
        public new void Clear()
        {
            this.Clear(raiseEventsByDefault);
        }

		/// <summary>
		/// Removes all items from a collection.
		/// </summary>
		/// <param name="raise"><c>true</c> to trigger events.</param>
        public void Clear(bool raise)
        {
            // Cleared carries no items, so handlers that need the removed entries must read them
            // before calling this.
            base.Clear();

            if (raise)
                this.RaiseClearing();
        }

		/// <summary>
		/// Inserts an item in the collection at the specified index.
		/// </summary>
		/// <param name="index"> The location at which the item should be inserted.</param>
		/// <param name="item">The item to be inserted.</param>
        public void Insert(int index, T item)
        {
            this.Insert(index, item, raiseEventsByDefault);
        }

		/// <summary>
		/// Inserts an item in the collection at the specified index.
		/// </summary>
		/// <param name="index"> The location at which the item should be inserted.</param>
		/// <param name="item">The item to be inserted.</param>
		/// <param name="raise"><c>true</c> to trigger events.</param>
        public void Insert(int index, T item, bool raise)
        {
            base.Insert(index, item);

            if (raise)
                RaiseInserting(item);
        }

        /// <summary>
		///  Removes the specified item from the collection.
		/// </summary>
		/// <param name="item">The item to be removed.</param>
        public void Remove(T item)
        {
            Remove(item, raiseEventsByDefault);
        }

		/// <summary>
		/// Removes the specified item from the collection.
		/// </summary>
		/// <param name="item">The item to be removed.</param>
		/// <param name="raise"><c>true</c> to trigger events.</param>
        public void Remove(T item, bool raise)
        {
            // ItemRemoved is raised even when the item was not present and nothing was removed,
            // because the result of the base removal is not checked.
            base.Remove(item);

            if (raise)
                RaiseRemoving(item);
        }

		
		/// <summary>
		/// Raises the event for adding a new item.
		/// </summary>
		/// <param name="item">The item to be inserted.</param>
        private void RaiseAdding(T item)
        {
            // The handler is copied to a local so an unsubscribe between the null check and the
            // call cannot cause a null invocation.
            EventHandler<GenericEventArgs<T>> h = ItemAdded;
            if (h != null)
                h(this, new GenericEventArgs<T>(item));
        }

        /// <summary>
		/// Raises the event for clearing a collection.
		/// </summary>
		private void RaiseClearing()
        {
            EventHandler h = Cleared;
            if (h != null)
                h(this, EventArgs.Empty);
        }

		/// <summary>
		/// Raises the event for inserting a new item.
		/// </summary>
		/// <param name="item">The item to be inserted.</param>
        private void RaiseInserting(T item)
        {
            EventHandler<GenericEventArgs<T>> h = ItemInserted;
            if (h != null)
                h(this, new GenericEventArgs<T>(item));
        }

		/// <summary>
		/// Raises the event for removing an item.
		/// </summary>
		/// <param name="item">The item to be removed.</param>
        private void RaiseRemoving(T item)
        {
            EventHandler<GenericEventArgs<T>> h = ItemRemoved;

            if (h != null)
                 h(this, new GenericEventArgs<T>(item));
        }
    }
}
