/*
 * Tests TimelineSelectionChanger<string>, a Collection<string> created through a non-public
 * constructor. Its distinct methods keep nulls and duplicates out of the selection. The range
 * methods return only the items they actually added or removed. ReplaceDistinct returns the new
 * item only when it was not already selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xunit;

namespace Controls.Tests.Part028
{
    public class SelectionChangerTests
    {
        [Fact]
        public void AddDistinctIgnoresNullAndDuplicates()
        {
            var changer = Changer("a");

            changer.Call<object>("AddDistinct", "b");
            changer.Call<object>("AddDistinct", "a");
            // The null is wrapped in an array so it arrives as the single argument, rather than
            // standing in for the argument array itself.
            changer.Call<object>("AddDistinct", new object[] { null });

            Assert.Equal(new[] { "a", "b" }, Items(changer));
        }

        [Fact]
        public void RangeChangesReturnOnlyTheRealChanges()
        {
            var changer = Changer("a", "b");

            // "a" is already selected, so only "c" is added; "x" was never selected, so only "b"
            // is removed.
            Assert.Equal(new object[] { "c" }, changer.Call<IList<object>>("AddRangeDistinct", new List<string> { "a", "c" }));
            Assert.Equal(new object[] { "b" }, changer.Call<IList<object>>("RemoveRangeDistinct", new List<string> { "b", "x" }));
            Assert.Equal(new[] { "a", "c" }, Items(changer));
        }

        [Fact]
        public void ReplaceDistinctOfEqualItemsDoesNothing()
        {
            var changer = Changer("a", "b");
            int changes = 0;
            ((INotifyCollectionChanged)changer.Target).CollectionChanged += (s, e) => changes++;

            // Replacing "a" with itself at index 0 returns nothing and raises no
            // CollectionChanged.
            Assert.Empty(changer.Call<IList<object>>("ReplaceDistinct", "a", "a", 0));
            Assert.Equal(0, changes);
        }

        [Fact]
        public void ReplacingWithAnItemAlreadySelectedKeepsItOnce()
        {
            var changer = Changer("a", "b", "c");

            // "c" replaces "a" at index 0, and its old copy at index 2 is dropped, leaving c, b.
            // Nothing is returned because "c" was already selected.
            Assert.Empty(changer.Call<IList<object>>("ReplaceDistinct", "c", "a", 0));
            Assert.Equal(new[] { "c", "b" }, Items(changer));

            // "d" is new, so replacing "b" at index 1 returns it and leaves c, d.
            Assert.Equal(new object[] { "d" }, changer.Call<IList<object>>("ReplaceDistinct", "d", "b", 1));
            Assert.Equal(new[] { "c", "d" }, Items(changer));
        }

        private static VisualizationInternals Changer(params string[] items)
        {
            Type type = VisualizationInternals.Type("Telerik.Windows.Controls.Timeline.TimelineSelectionChanger`1").MakeGenericType(typeof(string));
            // Passing true lets Activator use the type's non-public parameterless constructor.
            var changer = VisualizationInternals.Wrap(Activator.CreateInstance(type, true));
            foreach (string item in items)
            {
                ((Collection<string>)changer.Target).Add(item);
            }

            return changer;
        }

        private static string[] Items(VisualizationInternals changer)
        {
            return new List<string>((Collection<string>)changer.Target).ToArray();
        }
    }
}
