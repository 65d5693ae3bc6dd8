/*
 * Checks four parts of the controls library through their observable results: the calendar's date
 * helper, text filtering, the adapter collection that shows an additional item beside a source,
 * and the masked-input token rules. Internal helpers are called by name through Internals.Call,
 * which rethrows the inner exception of a reflection call, so a test can assert the exception the
 * helper itself throws. The adapter tests subscribe through Notices and then drive properties
 * through Set, which runs each property's changed callback by hand. Only changes made after
 * subscribing are recorded, so the order of these calls decides which notices appear.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.MaskedInput.Tokens;
using Telerik.Windows.Controls.MaskedInput.Tokens.Modifier;
using Xunit;

namespace Controls.Tests.Part003
{
    public class CalendarAndFilteringTests
    {
        /// <summary>
        /// Items with a Name property, so FindMatchingItems can match them by the member path
        /// "Name" while the asserts compare the objects themselves.
        /// </summary>
        private class City
        {
            public City(string name)
            {
                this.Name = name;
            }

            public string Name { get; private set; }
        }

        /// <summary>
        /// Casts the result to DateTime, so this serves only helpers that return dates;
        /// GetTotalMonths returns an int and goes through Internals.Call directly.
        /// </summary>
        private static DateTime Helper(string method, params object[] args)
        {
            return (DateTime)Internals.Call("Calendar.CalendarDateTimeHelper", method, args);
        }

        [Fact]
        public void CalendarHelperFindsPeriodStartsAndWeekRuleDays()
        {
            // 19 August 2017 is a Saturday, so the week-rule cases below land on the following
            // Friday, the following Tuesday and the day itself.
            var date = new DateTime(2017, 8, 19);

            Assert.Equal(new DateTime(2010, 1, 1), Helper("GetFirstDayofDecade", date));
            Assert.Equal(new DateTime(2000, 1, 1), Helper("GetFirstDayofCentury", date));
            Assert.Equal(new DateTime(2017, 8, 1), Helper("GetFirstDayofMonth", date));
            Assert.Equal(date.AddDays(6), Helper("GetStartingDayByWeekRule", date, CalendarWeekRule.FirstDay));
            Assert.Equal(date.AddDays(3), Helper("GetStartingDayByWeekRule", date, CalendarWeekRule.FirstFourDayWeek));
            Assert.Equal(date, Helper("GetStartingDayByWeekRule", date, CalendarWeekRule.FirstFullWeek));
            // The later date comes first: (2020·12+3) − (2019·12+11) = 4 months, and the days (1
            // against 30) are expected not to lower the count.
            Assert.Equal(4, (int)Internals.Call("Calendar.CalendarDateTimeHelper", "GetTotalMonths", new DateTime(2020, 3, 1), new DateTime(2019, 11, 30)));
            // Year 5 lies in the first decade; the helper's own ArgumentOutOfRangeException is
            // expected, which Call unwraps from the reflection wrapper.
            Assert.Throws<ArgumentOutOfRangeException>(() => Internals.Call("Calendar.CalendarDateTimeHelper", "GetFirstDayofDecade", new DateTime(5, 1, 1)));
        }

        [Fact]
        public void FilteringMatchesByModeAndSkipsSelectedItems()
        {
            var items = new[] { new City("Berlin"), new City("Bern"), new City("Alberta"), new City("bergen") };
            var filtering = new FilteringBehavior();

            // Case-insensitive StartsWith: Berlin, Bern and bergen match, Alberta does not, and
            // the matches keep the source order.
            var startsWith = filtering.FindMatchingItems("Ber", items, Enumerable.Empty<object>(), "Name", TextSearchMode.StartsWith).ToList();
            Assert.Equal(new object[] { items[0], items[1], items[3] }, startsWith);

            // Contains would match all four, but Bern is passed as already selected, so it is left
            // out.
            var contains = filtering.FindMatchingItems("ber", items, new object[] { items[1] }, "Name", TextSearchMode.Contains).ToList();
            Assert.Equal(new object[] { items[0], items[2], items[3] }, contains);
        }

        [Fact]
        public void CaseSensitiveModesAndEmptyTextNarrowTheMatches()
        {
            var items = new[] { "Berlin", "bergen", "Alberta" };
            var filtering = new FilteringBehavior();

            // With a null member path the strings themselves are matched; case-sensitive
            // StartsWith keeps only Berlin, because bergen starts with a lower-case b.
            Assert.Equal(new object[] { "Berlin" }, filtering.FindMatchingItems("Ber", items, Enumerable.Empty<object>(), null, TextSearchMode.StartsWithCaseSensitive));
            // Case-sensitive Contains finds lower-case "ber" in bergen and Alberta but not in
            // Berlin.
            Assert.Equal(new object[] { "bergen", "Alberta" }, filtering.FindMatchingItems("ber", items, Enumerable.Empty<object>(), null, TextSearchMode.ContainsCaseSensitive));
            // Empty and null text both give no matches rather than every item.
            Assert.Empty(filtering.FindMatchingItems(string.Empty, items, Enumerable.Empty<object>(), null, TextSearchMode.Contains));
            Assert.Empty(filtering.FindMatchingItems(null, items, Enumerable.Empty<object>(), null, TextSearchMode.StartsWith));
        }

        private static List<string> Notices(AddItemAdapterCollection adapter)
        {
            var notices = new List<string>();
            // Records each change as "Action item@index", taking the first of NewItems for an add
            // and the first of OldItems for a remove.
            adapter.CollectionChanged += (s, e) => notices.Add(e.Action + " " + (e.NewItems ?? e.OldItems)[0] + "@" + (e.NewItems != null ? e.NewStartingIndex : e.OldStartingIndex));
            return notices;
        }

        /// <summary>
        /// Sets the property and calls its changed callback as WPF does: Mono's property system
        /// only stores the value (and takes no null for an object property).
        /// </summary>
        private static void Set(AddItemAdapterCollection adapter, DependencyProperty property, object value)
        {
            // The old value is read before the change so that the callback receives both the old
            // and the new value.
            object old = adapter.GetValue(property);
            if (value == null)
            {
                adapter.ClearValue(property);
            }
            else
            {
                adapter.SetValue(property, value);
            }

            property.GetMetadata(adapter).PropertyChangedCallback(adapter, new DependencyPropertyChangedEventArgs(property, old, value));
        }

        [Fact]
        public void AddItemAdapterReportsSourceAndExtraItemChangesAtTheirIndexes()
        {
            // The auto-complete box's form: the text box last, after a plain list of boxes.
            var last = new AddItemAdapterCollection { AdditionalItemPosition = AdditionalItemPosition.Last };
            // The additional item is set before Notices subscribes, so adding it leaves no notice.
            Set(last, AddItemAdapterCollection.AdditionalItemProperty, "box");
            var notices = Notices(last);
            // With the additional item last, the source items take indexes 0 and 1 ahead of it.
            Set(last, AddItemAdapterCollection.SourceProperty, new List<object> { "a", "b" });
            // Clearing the additional item removes it from index 2, after the two source items.
            Set(last, AddItemAdapterCollection.AdditionalItemProperty, null);
            Assert.Equal(new[] { "Add a@0", "Add b@1", "Remove box@2" }, notices);

            // The extra item first but not set: the source's items start at 0.
            var first = new AddItemAdapterCollection();
            notices = Notices(first);
            Set(first, AddItemAdapterCollection.SourceProperty, new ObservableCollection<object> { "a" });
            Assert.Equal(new[] { "Add a@0" }, notices);
        }

        private static ITokenValidationRule Rule(char token, TokenTypes type)
        {
            // Asks the locator by reflection for the rule of a mask character in one token type;
            // the last asserts expect null for a character the type does not know.
            return (ITokenValidationRule)Internals.Call("MaskedInput.Tokens.TokenLocator", "GetTokenRule", token, type);
        }

        [Fact]
        public void MaskTokenRulesValidateAndFormat()
        {
            var digit = Rule('d', TokenTypes.AlphaNumeric);
            var letter = Rule('l', TokenTypes.AlphaNumeric);
            var any = Rule('a', TokenTypes.AlphaNumeric);
            var upper = (IModifierTokenValidationRule)Rule('>', TokenTypes.Modifier);

            Assert.True(digit.IsValid('7'));
            Assert.False(digit.IsValid('x'));
            Assert.False(letter.IsValid('7'));
            Assert.True(any.IsValid('x') && any.IsValid('7'));
            Assert.False(any.IsValid('-'));
            // The allowed range of 'd' is reported through its first and last characters, '0' and
            // '9'.
            Assert.Equal('0', Internals.Call("MaskedInput.Tokens.TokenLocator", "GetFirstAllowedCharForTokenRule", 'd', TokenTypes.AlphaNumeric));
            Assert.Equal('9', Internals.Call("MaskedInput.Tokens.TokenLocator", "GetLastAllowedCharForTokenRule", 'd', TokenTypes.AlphaNumeric));
            // '>' upper-cases the letters and leaves the digit as it is; '<' lower-cases.
            Assert.Equal("ABC1", upper.ApplyFormatTo("aBc1"));
            Assert.Equal("abc", ((IModifierTokenValidationRule)Rule('<', TokenTypes.Modifier)).ApplyFormatTo("ABC"));
            Assert.Null(Rule('d', TokenTypes.Modifier));
            Assert.Null(Rule('-', TokenTypes.AlphaNumeric));
        }
    }
}
