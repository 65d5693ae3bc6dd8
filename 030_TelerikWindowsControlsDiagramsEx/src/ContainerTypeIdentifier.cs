using System;
using System.Windows;

namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    /// <summary>
    /// Identifies a container kind by its CLR type alone, so two identifiers for the same type are
    /// equal even with different factories.
    /// </summary>
    public sealed class ContainerTypeIdentifier : IEquatable<ContainerTypeIdentifier>
    {
        private readonly Type type;

        private readonly Func<UIElement> factoryMethod;

        private ContainerTypeIdentifier(Type type, Func<UIElement> factoryMethod)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            this.type = type;
            this.factoryMethod = factoryMethod;
        }

        public static ContainerTypeIdentifier FromType<TContainer>()
            where TContainer : UIElement, new()
        {
            return new ContainerTypeIdentifier(typeof(TContainer), () => new TContainer());
        }

        /// <summary>
        /// Two null identifiers are equal; a null identifier never equals a non-null one.
        /// </summary>
        public static bool operator ==(ContainerTypeIdentifier left, ContainerTypeIdentifier right)
        {
            return object.ReferenceEquals(left, null) ? object.ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(ContainerTypeIdentifier left, ContainerTypeIdentifier right)
        {
            return !(left == right);
        }

        public UIElement Create()
        {
            if (factoryMethod != null)
            {
                return factoryMethod();
            }

            return null;
        }

        /// <summary>Indicates whether this instance and a specified object are equal.</summary>
        /// <returns>
        /// true if obj and this instance are the same type and represent the same value; otherwise, false.
        /// </returns>
        /// <param name="obj">The object to be compared to this instance. </param>
        public override bool Equals(object obj)
        {
            var identifier = obj as ContainerTypeIdentifier;
            return !object.ReferenceEquals(identifier, null) && this.Equals(identifier);
        }

        /// <summary>Indicates whether this instance and a specified object are equal.</summary>
        /// <returns>true if obj and this instance are the same type and represent the same value; otherwise, false.</returns>
        /// <param name="other">The class to be compared to this instance. </param>
        public bool Equals(ContainerTypeIdentifier other)
        {
            return !object.ReferenceEquals(other, null) && this.type == other.type;
        }

        /// <summary>Returns the hash code for this instance.</summary>
        /// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
        public override int GetHashCode()
        {
            return this.type.GetHashCode();
        }
    }
}
