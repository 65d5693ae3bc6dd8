using System;

namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Represents a generic event args, providing 'Entity' properties
    /// </summary>
    /// <typeparam name="T">The type of the 'Entity' property</typeparam>
    public class GenericEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the GenericEventArgs class.
        /// </summary>
        public GenericEventArgs() { }
        /// <summary>
        /// Initializes a new instance of the GenericEventArgs class.
        /// </summary>
        /// <param name="entity">The entity of the event</param>
        public GenericEventArgs(T entity)
        {
            // The parameterless constructor leaves Entity at default(T). The public setter lets
            // handlers replace it.
            this.Entity = entity;
        }

        /// <summary>
        /// Gets or sets the entity of the event
        /// </summary>
        public T Entity { get; set; }
    }
}
