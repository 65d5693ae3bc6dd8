/*
 * Pins down how the Argument guard helpers behave. The null checks throw ArgumentNullException
 * carrying the parameter name, and the empty checks throw ArgumentException. The collection-only
 * emptiness check does not test for null, and Assert throws only when its condition is false. Each
 * test calls a helper directly and either expects one exception type or expects the call to return
 * normally.
 */
using System;
using System.Collections.Generic;
using Telerik.JustCode.Utils;
using Xunit;

namespace Extension.Tests
{
    public class ArgumentTests
    {
        [Fact]
        public void NullChecksThrowArgumentNullExceptionAndPassOtherwise()
        {
            Assert.Equal("p", Assert.Throws<ArgumentNullException>(() => Argument.MustNotBeNull(null, "p")).ParamName);
            Argument.MustNotBeNull(new object(), "p");
            // A null string raises ArgumentNullException rather than ArgumentException, so null is
            // tested before emptiness.
            Assert.Throws<ArgumentNullException>(() => Argument.MustNotBeNullOrEmpty(null, "p"));
            Assert.Throws<ArgumentNullException>(() => Argument.MustNotBeNullOrEmptyCollection<int>(null, "p"));
        }

        [Fact]
        public void EmptyChecksThrowArgumentExceptionAndPassOtherwise()
        {
            Assert.Equal("p", Assert.Throws<ArgumentException>(() => Argument.MustNotBeNullOrEmpty("", "p")).ParamName);
            Argument.MustNotBeNullOrEmpty("x", "p");
            Assert.Throws<ArgumentException>(() => Argument.MustNotBeEmptyCollection(new List<int>(), "p"));
            Argument.MustNotBeEmptyCollection(new List<int> { 1 }, "p");
            Assert.Throws<ArgumentException>(() => Argument.MustNotBeNullOrEmptyCollection(new List<int>(), "p"));
            Argument.MustNotBeNullOrEmptyCollection(new List<int> { 1 }, "p");
        }

        [Fact]
        public void EmptyCollectionCheckDoesNotCheckForNull()
        {
            // Null goes straight into the emptiness test and is dereferenced there, so the
            // runtime's NullReferenceException escapes instead of a guard exception.
            Assert.Throws<NullReferenceException>(() => Argument.MustNotBeEmptyCollection<int>(null, "p"));
        }

        [Fact]
        public void AssertThrowsWithMessageOnlyWhenConditionFails()
        {
            var ex = Assert.Throws<ArgumentException>(() => Argument.Assert(false, "bad", "p"));
            Assert.Equal("p", ex.ParamName);
            Assert.StartsWith("bad", ex.Message);
            // The overload without a parameter name leaves ParamName null.
            Assert.Null(Assert.Throws<ArgumentException>(() => Argument.Assert(false, "bad")).ParamName);
            Argument.Assert(true, "bad", "p");
            Argument.Assert(true, "bad");
        }
    }
}
