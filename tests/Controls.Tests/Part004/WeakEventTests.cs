/*
 * Tests WeakEvent.Subscribe, which hooks a listener to a named event on a source and returns a
 * token. The listener receives each raise through ReceiveWeakEvent until the token's Unsubscribe
 * detaches the handler from the source. The source does not keep the listener alive. After the
 * listener is collected, the next raise finds it gone and removes the subscription itself.
 * PropertyDescriptorValueChangedWeakEvent reports values set through a PropertyDescriptor until
 * its returned IDisposable is disposed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Telerik.Windows.Data;
using Xunit;

namespace Controls.Tests.Part004
{
    public class WeakEventTests
    {
        [Fact]
        public void DeliversUntilUnsubscribed()
        {
            var source = new Source();
            var listener = new Listener();

            // The cast picks the listener interface, and so the event-args type, that Subscribe is
            // bound to.
            var token = WeakEvent.Subscribe(nameof(INotifyPropertyChanged.PropertyChanged), source, (IWeakEventListener<PropertyChangedEventArgs>)listener);
            source.Raise("First");
            token.Unsubscribe();
            source.Raise("Second");

            Assert.Equal(new[] { "First" }, listener.Received);
            Assert.False(token.IsSubscribed);
            // HasHandlers checks the PropertyChanged delegate itself, so this shows that
            // Unsubscribe really removed the handler from the source.
            Assert.False(source.HasHandlers);
        }

        [Fact]
        public void AcceptsHandlerTypesOverDerivedArguments()
        {
            var source = new Source();
            var listener = new EventArgsListener();

            // Tick raises UnhandledExceptionEventArgs while the listener takes EventArgs, so a
            // handler over a base args type is accepted.
            WeakEvent.Subscribe(nameof(Source.Tick), source, listener);
            source.RaiseTick();

            Assert.Equal(1, listener.Count);
        }

        [Fact]
        public void DoesNotKeepTheListenerAlive()
        {
            var source = new Source();
            WeakEvent.WeakEventToken<PropertyChangedEventArgs> token;
            // The listener is created inside a separate non-inlined method, so this method holds
            // no strong reference to it and the collector can reclaim it.
            WeakReference listener = Subscribe(source, out token);

            // Collecting, running finalizers and collecting again gives the listener every chance
            // to be reclaimed before IsAlive is checked.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            Assert.False(listener.IsAlive);

            // The next event finds the listener gone and takes the subscription out.
            source.Raise("After");
            Assert.False(token.IsSubscribed);
            Assert.False(source.HasHandlers);
        }

        [Fact]
        public void UnknownEventIsRejected()
        {
            // An event name the source lacks gives ArgumentException. A null source gives
            // ArgumentNullException, and its generic arguments must be written out because null
            // carries no type.
            Assert.Throws<ArgumentException>(() => WeakEvent.Subscribe("Missing", new Source(), (IWeakEventListener<PropertyChangedEventArgs>)new Listener()));
            Assert.Throws<ArgumentNullException>(() => WeakEvent.Subscribe<Source, PropertyChangedEventArgs>("PropertyChanged", null, new Listener()));
        }

        [Fact]
        public void PropertyDescriptorSubscriptionReportsChangesUntilDisposed()
        {
            var component = new Source();
            PropertyDescriptor descriptor = TypeDescriptor.GetProperties(component)["Value"];
            var changes = new List<string>();

            IDisposable subscription = PropertyDescriptorValueChangedWeakEvent.Subscribe(descriptor, component, (d, c) => changes.Add(d.Name + "=" + ((Source)c).Value));
            // SetValue through the descriptor is what raises the value-changed notification. The
            // Value property itself raises nothing.
            descriptor.SetValue(component, 5);
            subscription.Dispose();
            // After Dispose, this second change is not reported, so the list holds only "Value=5".
            descriptor.SetValue(component, 6);

            Assert.Equal(new[] { "Value=5" }, changes);
        }

        /// <summary>
        /// NoInlining keeps this method from merging into its caller, where the listener could stay
        /// reachable through a local.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static WeakReference Subscribe(Source source, out WeakEvent.WeakEventToken<PropertyChangedEventArgs> token)
        {
            var listener = new Listener();
            token = WeakEvent.Subscribe(nameof(INotifyPropertyChanged.PropertyChanged), source, (IWeakEventListener<PropertyChangedEventArgs>)listener);
            return new WeakReference(listener);
        }

        public sealed class Source : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            public event EventHandler<UnhandledExceptionEventArgs> Tick;

            public int Value { get; set; }

            public bool HasHandlers
            {
                get { return this.PropertyChanged != null; }
            }

            public void Raise(string name)
            {
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }

            public void RaiseTick()
            {
                this.Tick?.Invoke(this, new UnhandledExceptionEventArgs(new object(), false));
            }
        }

        private sealed class Listener : IWeakEventListener<PropertyChangedEventArgs>
        {
            public List<string> Received { get; } = new List<string>();

            public void ReceiveWeakEvent(object sender, PropertyChangedEventArgs args)
            {
                this.Received.Add(args.PropertyName);
            }
        }

        private sealed class EventArgsListener : IWeakEventListener<EventArgs>
        {
            public int Count { get; private set; }

            public void ReceiveWeakEvent(object sender, EventArgs args)
            {
                this.Count++;
            }
        }
    }
}
