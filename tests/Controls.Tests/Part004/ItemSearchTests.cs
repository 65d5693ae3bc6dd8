/*
 * Tests the item search helpers. FindItems reads a value from each item through a ValueRetriever
 * path, tests that value with the predicate, and returns the matching items with their source
 * positions. ValueRetriever follows a dotted path step by step and yields null when a step is null
 * or missing. TextSearch turns values into plain text, and TextSearchMode's extension methods
 * split a mode into case sensitivity and contains or starts-with matching.
 */
using System;
using System.Linq;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Primitives;
using Xunit;

namespace Controls.Tests.Part004
{
    public class ItemSearchTests
    {
        [Fact]
        public void FindsItemsWhoseTextMatches()
        {
            var items = new[] { new Person("Anna", "Oslo"), new Person("Bert", "Bergen"), new Person("anders", null) };
            var search = new ItemSearchControl(items);

            // The predicate receives the Name value, not the Person. "anders" passes because the
            // comparison ignores case, and "Bert" fails.
            var found = search.FindItems(v => TextSearch.ConvertToPlainText(v).StartsWith("an", StringComparison.OrdinalIgnoreCase), new ValueRetriever("Name")).ToList();

            Assert.Equal(new object[] { items[0], items[2] }, found.Select(r => r.Item));
            // Index is the position in the source array, so a skipped item leaves a gap (0, 2)
            // instead of renumbering.
            Assert.Equal(new[] { 0, 2 }, found.Select(r => r.Index));
        }

        [Fact]
        public void DottedPathReadsNestedValues()
        {
            var person = new Person("Anna", "Oslo");

            Assert.Equal("Oslo", new ValueRetriever("Address.City").GetValue(person));
            // The path keeps going past a string: City gives "Oslo" and its Length gives 4, so any
            // step can read a member of whatever type the previous step returned.
            Assert.Equal(4, new ValueRetriever("Address.City.Length").GetValue(person));
            // An empty path and a null path both return the item itself, not null.
            Assert.Same(person, new ValueRetriever(string.Empty).GetValue(person));
            Assert.Same(person, new ValueRetriever(null).GetValue(person));
        }

        [Fact]
        public void NullOrMissingOnThePathGivesNull()
        {
            // The constructor always creates a Place, so Address is set to null afterwards to
            // break the path in the middle.
            var homeless = new Person("Bert", null) { Address = null };

            Assert.Null(new ValueRetriever("Address.City").GetValue(homeless));
            // Person has no Nickname member, and a missing member gives null instead of throwing.
            Assert.Null(new ValueRetriever("Nickname").GetValue(homeless));
            Assert.Null(new ValueRetriever("Name").GetValue(null));
            // GetPrimaryText turns the null from a broken path into an empty string, but returns a
            // real value unchanged.
            Assert.Equal(string.Empty, TextSearch.GetPrimaryText(homeless, "Address.City"));
            Assert.Equal("Bert", TextSearch.GetPrimaryText(homeless, "Name"));
        }

        [Theory]
        [InlineData(TextSearchMode.StartsWith, false, false, true)]
        [InlineData(TextSearchMode.Contains, false, true, false)]
        [InlineData(TextSearchMode.StartsWithCaseSensitive, true, false, true)]
        [InlineData(TextSearchMode.ContainsCaseSensitive, true, true, false)]
        public void ModesTellTheirParts(TextSearchMode mode, bool caseSensitive, bool contains, bool startsWith)
        {
            Assert.Equal(caseSensitive, mode.IsCaseSensitive());
            Assert.Equal(contains, mode.IsContains());
            Assert.Equal(startsWith, mode.IsStartsWith());
        }

        [Fact]
        public void PlainTextOfNullIsEmpty()
        {
            Assert.Equal(string.Empty, TextSearch.ConvertToPlainText(null));
            // Values that are not strings are converted to their text, so the int 12 becomes "12".
            Assert.Equal("12", TextSearch.ConvertToPlainText(12));
        }

        public sealed class Person
        {
            public Person(string name, string city)
            {
                this.Name = name;
                this.Address = new Place { City = city };
            }

            public string Name { get; set; }

            public Place Address { get; set; }
        }

        public sealed class Place
        {
            /// <summary>
            /// City is a field, not a property, so DottedPathReadsNestedValues also shows that path
            /// steps can read fields.
            /// </summary>
            public string City;
        }
    }
}
