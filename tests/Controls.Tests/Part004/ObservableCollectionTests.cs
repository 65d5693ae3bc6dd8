/*
 * Tests RadObservableCollection's notification batching and its cancellable CollectionChanging
 * event, and how ObservableItemCollection relays its items' property changes. Suspend calls nest,
 * and every suspend must be matched by a resume before one Reset is raised for all the edits made
 * in between. Edits made while suspended still change the list at once. CollectionChanging runs
 * before each edit, and setting Cancel stops both the edit and its CollectionChanged.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Telerik.Windows.Data;
using Xunit;

namespace Controls.Tests.Part004
{
    public class ObservableCollectionTests
    {
        [Fact]
        public void SuspendedChangesGiveOneResetWhenResumed()
        {
            var collection = new RadObservableCollection<int> { 1 };
            var actions = new List<NotifyCollectionChangedAction>();
            collection.CollectionChanged += (s, e) => actions.Add(e.Action);

            collection.SuspendNotifications();
            collection.Add(2);
            collection.Remove(1);
            // The second suspend nests inside the first, so the suspension depth is now two.
            collection.SuspendNotifications();
            collection.Add(3);
            // This resume ends only the inner suspension, so nothing is raised yet and
            // NotificationsSuspended stays true.
            collection.ResumeNotifications();

            Assert.Empty(actions);
            Assert.True(collection.NotificationsSuspended);

            // The outer resume raises a single Reset for three edits. Adding 2, removing 1 and
            // adding 3 to [1] leaves [2, 3].
            collection.ResumeNotifications();

            Assert.Equal(NotifyCollectionChangedAction.Reset, Assert.Single(actions));
            Assert.Equal(new[] { 2, 3 }, collection.ToArray());
        }

        [Fact]
        public void ResumeWithoutChangesRaisesNothing()
        {
            var collection = new RadObservableCollection<int>();
            int raised = 0;
            collection.CollectionChanged += (s, e) => raised++;

            collection.SuspendNotifications();
            collection.ResumeNotifications();
            // The extra resume has no matching suspend and leaves the collection unsuspended. The
            // suspension before it made no edits, so no Reset is raised at all.
            collection.ResumeNotifications();

            Assert.Equal(0, raised);
            Assert.False(collection.NotificationsSuspended);
        }

        [Fact]
        public void AddRangeAndRemoveItemsRaiseOneResetEach()
        {
            var collection = new RadObservableCollection<string>();
            var actions = new List<NotifyCollectionChangedAction>();
            collection.CollectionChanged += (s, e) => actions.Add(e.Action);

            // AddRange raises one Reset instead of three Adds, and RemoveItems raises one Reset
            // for two removals, giving two events in total.
            collection.AddRange(new[] { "a", "b", "c" });
            collection.RemoveItems(new[] { "a", "c" });

            Assert.Equal(2, actions.Count);
            Assert.All(actions, a => Assert.Equal(NotifyCollectionChangedAction.Reset, a));
            Assert.Equal(new[] { "b" }, collection.ToArray());
        }

        [Fact]
        public void CancelledChangesLeaveTheListAsItWas()
        {
            var collection = new RadObservableCollection<string> { "kept" };
            var seen = new List<CollectionChangeAction>();
            int raised = 0;
            collection.CollectionChanged += (s, e) => raised++;
            collection.CollectionChanging += (s, e) =>
            {
                seen.Add(e.Action);
                // Every change is cancelled, so none of the four edits below may touch the list.
                e.Cancel = true;
            };

            collection.Add("new");
            collection.Remove("kept");
            collection[0] = "replaced";
            // The indexer set and Clear are cancelled too, but the test only checks the first two
            // recorded actions.
            collection.Clear();

            // The list still holds only "kept" and CollectionChanged never fired, so a cancelled
            // edit reaches neither the list nor its listeners.
            Assert.Equal(new[] { "kept" }, collection.ToArray());
            Assert.Equal(0, raised);
            Assert.Equal(CollectionChangeAction.Add, seen[0]);
            Assert.Equal(CollectionChangeAction.Remove, seen[1]);
        }

        [Fact]
        public void ChangingCarriesTheItemAndAllowsTheChange()
        {
            var collection = new RadObservableCollection<string>();
            CollectionChangingEventArgs args = null;
            collection.CollectionChanging += (s, e) => args = e;

            // The handler leaves Cancel unset, so the edit goes through, and the args carry both
            // the action and the item.
            collection.Add("x");

            Assert.Equal(CollectionChangeAction.Add, args.Action);
            Assert.Equal("x", args.Item);
            Assert.Equal(new[] { "x" }, collection.ToArray());
        }

        [Fact]
        public void ItemCollectionReportsPropertyChangesOfItsItemsOnly()
        {
            var inside = new Item();
            var removed = new Item();
            var collection = new ObservableItemCollection<Item> { inside, removed };
            var names = new List<string>();
            collection.ItemChanged += (s, e) => names.Add(((Item)e.Item == inside ? "inside." : "other.") + e.PropertyName);

            // Removing the item unhooks it, so its later Name change is not reported.
            collection.Remove(removed);
            removed.Name = "gone";
            inside.Name = "changed";

            // Only the change on the item still in the collection is reported, prefixed with its
            // property name.
            Assert.Equal(new[] { "inside.Name" }, names);
        }

        private sealed class Item : INotifyPropertyChanged
        {
            private string name;

            public event PropertyChangedEventHandler PropertyChanged;

            public string Name
            {
                get { return this.name; }
                set
                {
                    this.name = value;
                    // PropertyChanged is raised on every set, even when the value does not change.
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name"));
                }
            }
        }
    }
}
