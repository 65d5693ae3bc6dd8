/*
 * Tests the common option types. Visual aid sizes are clamped and keep their option object, and
 * hint diffs report what changed together with the settings page. DiffWith rejects an option of a
 * different kind. Hint, marker and ignored-error options survive an XmlSerializer round trip and
 * are compared by content, and an unknown appearance name fails to load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Telerik.JustCode.BaseClassLibraryExtensions;
using Telerik.JustCode.CommonSettings;
using Telerik.JustCode.Settings.Collections;
using Telerik.JustCode.Settings.Options;
using Xunit;

namespace Extension.Tests.Part016
{
    public class CommonSettingsTests
    {
        [Fact]
        public void VisualAidSizesClampToTheirRangeAndKeepTheOptionObject()
        {
            var settings = new VisualAidSettings();
            var size = settings.VisualAidSize;
            Assert.Equal(18, size.Value);

            // Assigning a number keeps the existing option object and writes a clamped value into
            // it: 60 becomes 50.
            settings.VisualAidSize = 60;
            Assert.Same(size, settings.VisualAidSize);
            Assert.Equal(50, settings.VisualAidSize.Value);

            // A value of 5, below the range, ends as 18.
            settings.VisualAidSize = 5;
            Assert.Equal(18, settings.VisualAidSize.Value);

            var inRange = new DoubleSettingsOption(30);
            // An option object whose value is already in range is stored as given, not copied.
            settings.VisualAidSize = inRange;
            Assert.Same(inRange, settings.VisualAidSize);

            // The tag width has its own range: 20 comes out as 12 and 5 as 8.
            settings.VisualAidTagWidth = 20;
            Assert.Equal(12, settings.VisualAidTagWidth.Value);
            settings.VisualAidTagWidth = 5;
            Assert.Equal(8, settings.VisualAidTagWidth.Value);
        }

        [Fact]
        public void HintsDiffListsTheChangedHintsWithTheirPage()
        {
            var current = new HintsOption();
            current.Value.Add("C#.a", new HintBoolOption("C#", true));
            current.Value.Add("C#.b", new HintBoolOption("C#", false));
            var saved = new HintsOption();
            saved.Value.Add("C#.a", new HintBoolOption("C#", true));
            saved.Value.Add("C#.b", new HintBoolOption("C#", true));

            // Only "C#.b" differs (false now, true saved), so the diff has one entry with both
            // values.
            var diff = ((ISubOptionsCollection)current).DiffWith(saved);

            var info = Assert.Single(diff);
            Assert.False(((HintBoolOption)info.CurrentValue).Value);
            Assert.True(((HintBoolOption)info.OtherValue).Value);
            // The page key is "CodeAnalysisHintsSettings." followed by the hint's language.
            Assert.Equal("CodeAnalysisHintsSettings.C#", info.PageKey);
        }

        [Fact]
        public void DiffWithAnotherOptionTypeThrows()
        {
            // Both directions fail, so DiffWith requires the other collection to be of its own
            // option type.
            Assert.Throws<ArgumentException>(() => ((ISubOptionsCollection)new HintsOption()).DiffWith(new CodeMarkersAppearanceOption()));
            Assert.Throws<ArgumentException>(() => ((ISubOptionsCollection)new CodeMarkersAppearanceOption()).DiffWith(new HintsOption()));
        }

        [Fact]
        public void MarkerOptionsRoundTripThroughXml()
        {
            var hints = new HintsOption();
            hints.Value.Add("C#.a", new HintBoolOption("C#", true));
            hints.Value.Add("C#.b", new HintBoolOption("C#", false));
            var markers = new CodeMarkersAppearanceOption();
            markers.Value.Add("C#.w", new DisplayOption("C#", WarningDisplayOption.ShowAsError));

            var hintsRead = RoundTrip(hints);
            var markersRead = RoundTrip(markers);

            // The read copy is a new object, so Equals must compare contents to succeed.
            Assert.True(hints.Equals(hintsRead));
            Assert.False(hintsRead.Value["C#.b"].Value);
            Assert.True(markers.Equals(markersRead));
        }

        [Fact]
        public void IgnoredErrorsEqualTheirReloadedCopyUntilASetChanges()
        {
            // Errors are ignored per file, keyed by a file path relative to its project, with a
            // set of problem numbers.
            var ignored = new IgnoredErrorsOption { Value = new Dictionary<RelativeFilePath, IgnoredProblemsSet> { { new RelativeFilePath("a.cs", "p.csproj"), new IgnoredProblemsSet { 7, 9 } } } };

            var read = RoundTrip(ignored);

            Assert.True(ignored.Equals(read));
            // Adding 8 to the reloaded set makes the two unequal, so equality compares set
            // contents and the reload holds its own set.
            read.Value.Values.Single().Add(8);
            Assert.False(ignored.Equals(read));
        }

        [Fact]
        public void UnknownAppearanceNameFailsToLoad()
        {
            // "Loud" is not a known appearance name; ThrowsAny is used because the serializer may
            // wrap the failure in another exception.
            var xml = "<CodeMarkersAppearanceOption><CodeMarkerDisplay><Name>x</Name><Appearance>Loud</Appearance></CodeMarkerDisplay></CodeMarkersAppearanceOption>";
            var serializer = new XmlSerializer(typeof(CodeMarkersAppearanceOption));
            Assert.ThrowsAny<Exception>(() => serializer.Deserialize(new StringReader(xml)));
        }

        /// <summary>
        /// Writes the value to a string and reads it back with the same serializer.
        /// </summary>
        private static T RoundTrip<T>(T value)
        {
            var serializer = new XmlSerializer(typeof(T));
            var writer = new StringWriter();
            serializer.Serialize(writer, value);
            return (T)serializer.Deserialize(new StringReader(writer.ToString()));
        }
    }
}
