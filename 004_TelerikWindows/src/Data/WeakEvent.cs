using System;
using System.ComponentModel;
using System.Reflection;

namespace Telerik.Windows.Data
{
    /// <summary>
    /// Receives an event through <see cref="WeakEvent"/>.
    /// </summary>
    public interface IWeakEventListener<TArgs>
    {
        void ReceiveWeakEvent(object sender, TArgs args);
    }

    /// <summary>
    /// Subscribes a listener to an event without the source keeping the listener alive: the
    /// source holds a small token, the token holds the listener weakly and unsubscribes itself
    /// once the listener is gone.
    /// </summary>
    public static class WeakEvent
    {
        /// <summary>
        /// Subscribes <paramref name="listener"/> to the event <paramref name="eventName"/> of
        /// <paramref name="source"/>; the event's handler type must take (object, TArgs or a type derived from it).
        /// </summary>
        public static WeakEventToken<TArgs> Subscribe<TSource, TArgs>(string eventName, TSource source, IWeakEventListener<TArgs> listener)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (listener == null)
            {
                throw new ArgumentNullException("listener");
            }

            EventInfo eventInfo = source.GetType().GetEvent(eventName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?? typeof(TSource).GetEvent(eventName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (eventInfo == null)
            {
                throw new ArgumentException(string.Format("{0} has no event {1}.", source.GetType(), eventName), "eventName");
            }

            var token = new WeakEventToken<TArgs>(source, eventInfo, listener);
            token.Attach();
            return token;
        }

        /// <summary>
        /// One subscription made by <see cref="Subscribe{TSource,TArgs}"/>.
        /// </summary>
        public sealed class WeakEventToken<TArgs>
        {
            private static readonly MethodInfo HandlerMethod = typeof(WeakEventToken<TArgs>).GetMethod("OnEvent", BindingFlags.Instance | BindingFlags.NonPublic);

            private readonly object source;
            private readonly EventInfo eventInfo;
            private readonly WeakReference listener;
            private Delegate handler;

            internal WeakEventToken(object source, EventInfo eventInfo, IWeakEventListener<TArgs> listener)
            {
                this.source = source;
                this.eventInfo = eventInfo;
                this.listener = new WeakReference(listener);
            }

            /// <summary>
            /// Gets whether the token still listens to the source.
            /// </summary>
            public bool IsSubscribed
            {
                get { return this.handler != null; }
            }

            public void Unsubscribe()
            {
                Delegate current = this.handler;
                if (current != null)
                {
                    this.handler = null;
                    this.eventInfo.GetRemoveMethod(true).Invoke(this.source, new object[] { current });
                }
            }

            internal void Attach()
            {
                this.handler = Delegate.CreateDelegate(this.eventInfo.EventHandlerType, this, HandlerMethod);
                this.eventInfo.GetAddMethod(true).Invoke(this.source, new object[] { this.handler });
            }

            private void OnEvent(object sender, TArgs args)
            {
                var target = this.listener.Target as IWeakEventListener<TArgs>;
                if (target == null)
                {
                    this.Unsubscribe();
                    return;
                }

                target.ReceiveWeakEvent(sender, args);
            }
        }
    }

    /// <summary>
    /// Subscribes to the value changes of one property of one component.
    /// </summary>
    public static class PropertyDescriptorValueChangedWeakEvent
    {
        /// <summary>
        /// Calls <paramref name="callback"/> with the descriptor and the component whenever the
        /// descriptor reports a change of the component's value, until the result is disposed.
        /// </summary>
        public static IDisposable Subscribe(PropertyDescriptor descriptor, object component, Action<PropertyDescriptor, object> callback)
        {
            if (descriptor == null)
            {
                throw new ArgumentNullException("descriptor");
            }

            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            return new Subscription(descriptor, component, callback);
        }

        private sealed class Subscription : IDisposable
        {
            private readonly PropertyDescriptor descriptor;
            private readonly WeakReference component;
            private Action<PropertyDescriptor, object> callback;

            public Subscription(PropertyDescriptor descriptor, object component, Action<PropertyDescriptor, object> callback)
            {
                this.descriptor = descriptor;
                this.component = new WeakReference(component);
                this.callback = callback;
                descriptor.AddValueChanged(component, this.OnValueChanged);
            }

            public void Dispose()
            {
                object target = this.component.Target;
                if (this.callback != null && target != null)
                {
                    this.descriptor.RemoveValueChanged(target, this.OnValueChanged);
                }

                this.callback = null;
            }

            private void OnValueChanged(object sender, EventArgs e)
            {
                var action = this.callback;
                if (action != null)
                {
                    action(this.descriptor, sender);
                }
            }
        }
    }
}
