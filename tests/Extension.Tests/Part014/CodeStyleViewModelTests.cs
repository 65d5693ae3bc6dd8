/*
 * Tests the view models for code style options and the helpers that cut and format preview text. A
 * stub Dialog stands in for the configuration dialog. Its AddOrRemoveModifiedOption writes the
 * value into the option and records the page key, so view model edits can be checked on the option
 * objects. One shared metadata object gives a bool option the previews "on" and "off". The last
 * test runs inside a console session so preview text goes through the engine's formatting service.
 */
using System.Collections.Generic;
using Telerik.JustCode;
using Telerik.JustCode.CodeStyleSettings.CSharp;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.CodeStyleSettings.General.BlankLines;
using Telerik.JustCode.CodeStyleSettings.Roslyn.CSharp;
using Telerik.JustCode.CodeSytleSettingsUI;
using Telerik.JustCode.CodeSytleSettingsUI.BlankLines;
using Telerik.JustCode.CommonLanguageModel.Data;
using Telerik.JustCode.Formatter.Configuration;
using Telerik.JustCode.Settings.Options;
using Telerik.JustCode.UserInterface.Configuration;
using Xunit;

namespace Extension.Tests.Part014
{
    public class CodeStyleViewModelTests
    {
        /// <summary>
        /// Previews are "on" for a selected value and "off" for a deselected one, as the "[off]"
        /// result below shows once the bracket wrapper is applied.
        /// </summary>
        private static readonly CodeStyleOptionUIMetadata Metadata = new CodeStyleOptionUIMetadata(new CodeStyleOptionKey("K"), "Name", "Group", null, "on", "off", typeof(bool)) { PageKey = "C#CodeStyles" };

        [Fact]
        public void TogglingCyclesTheValuesThroughTheDialog()
        {
            var dialog = new Dialog();
            // Starting from Stick, toggling cycles to SlightlyLess, then Middle, then back to
            // Stick.
            var label = new LabelIndentFormatterOptionViewModel(Metadata, new LearnableEnumCodeStyleOption<LabelIndentOption> { Value = LabelIndentOption.Stick }, s => s, dialog);
            var flag = new BoolCodeStyleOptionViewModel(Metadata, new LearnableBoolCodeStyleOption { Value = true }, s => "[" + s + "]", dialog);
            var changes = new List<string>();
            flag.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

            label.ToggleValue();
            var second = label.Value;
            label.ToggleValue();
            var third = label.Value;
            label.ToggleValue();
            // While the view model is not selected this toggle leaves Value at true. After
            // IsSelected is set it flips to false, and the preview becomes "[off]".
            flag.ToggleValueISSelected();
            var unselected = flag.Value;
            flag.IsSelected = true;
            flag.ToggleValueISSelected();

            Assert.Equal(new[] { LabelIndentOption.SlightlyLess, LabelIndentOption.Middle, LabelIndentOption.Stick }, new[] { second, third, label.Value });
            Assert.True(unselected);
            Assert.False(flag.Value);
            Assert.Equal("[off]", flag.Preview);
            Assert.Contains("Preview", changes);
            // Several writes go through the dialog, but the stub records each page key only once.
            Assert.Equal(new[] { "C#CodeStyles" }, dialog.Pages.ToArray());
        }

        [Fact]
        public void BlankLinesSummaryShowsOnlyAnEqualRange()
        {
            var dialog = new Dialog();
            // BasicOptionValue shows a count only when the minimum and maximum are equal: 1..1
            // gives 1, while 0..2 and a null option give null.
            var equal = new SimpleBlankLinesCodeStyleOptionViewModel(Metadata, new BlankLinesCodeStyleOption<SimpleBlankLinesCodeStyleOption>(new SimpleBlankLinesCodeStyleOption("d", 1, 1)), dialog);
            var mixedOption = new SimpleBlankLinesCodeStyleOption("d", 0, 2);
            var mixed = new SimpleBlankLinesCodeStyleOptionViewModel(Metadata, new BlankLinesCodeStyleOption<SimpleBlankLinesCodeStyleOption>(mixedOption), dialog);
            var empty = new SimpleBlankLinesCodeStyleOptionViewModel(Metadata, new BlankLinesCodeStyleOption<SimpleBlankLinesCodeStyleOption>(null), dialog);

            Assert.Equal(1, equal.BasicOptionValue);
            Assert.Null(mixed.BasicOptionValue);
            Assert.Null(empty.BasicOptionValue);

            // Setting the summary to 3 writes 3 into both the minimum and the maximum.
            mixed.BasicOptionValue = 3;
            Assert.Equal(3, mixedOption.MinBlankLinesAfter);
            Assert.Equal(3, mixedOption.MaxBlankLinesAfter);

            // Raising only the maximum to 4 makes the range unequal again, so the summary returns
            // to null.
            mixed.BlankLinesAfter.MaxBlankLinesAfter = 4;
            Assert.Null(mixed.BasicOptionValue);
        }

        [Fact]
        public void PreviewTextIsCutBetweenItsMarkersAndUnindented()
        {
            // The TO_FORMAT_PREVIEW marker must open the text. Extraction keeps the rows between
            // the PREVIEW_START and PREVIEW_END rows and removes the shared four-space indent,
            // leaving "int b;" two spaces deeper. It joins rows with Environment.NewLine, returns
            // text without markers unchanged and passes null through.
            var text = "// TO_FORMAT_PREVIEW\nclass A\n{\n    // PREVIEW_START\n    int a;\n      int b;\n    // PREVIEW_END\n}";

            Assert.True(CodeStyleSettingsHelper.ShouldFormatPreviewText(text));
            Assert.False(CodeStyleSettingsHelper.ShouldFormatPreviewText("x\n// TO_FORMAT_PREVIEW"));
            Assert.Equal("int a;\r\n  int b;".Replace("\r\n", System.Environment.NewLine), CodeStyleSettingsHelper.ExtractTextForPreview(text));
            Assert.Equal("no markers", CodeStyleSettingsHelper.ExtractTextForPreview("no markers"));
            Assert.Null(CodeStyleSettingsHelper.ExtractTextForPreview(null));
        }

        [Fact]
        public void PreviewFollowsTheOptionsThroughTheEnginesFormattingService()
        {
            // The console session provides the running application whose service container
            // supplies IFormattingService.
            using (var session = new Part020.ConsoleSession("A.cs", "class A { }"))
            {
                var service = JustCodeApplication.Instance.ServiceContainer.GetService<IFormattingService>();
                var data = new FormatterSettingsData { UseTabs = false, TabSize = 4, IndentSize = 4 };
                const string Text = "// TO_FORMAT_PREVIEW\nclass A{\n// PREVIEW_START\nvoid M(int a,int b){}\n// PREVIEW_END\n}";
                var withSpace = CodeStyleSettingsHelper.FormatPreviewText(service, data, Text, "C#");
                // The setting is changed through the session's settings service between the two
                // calls, and the second call picks up the new value.
                session.Ide.Startup.SettingsService.Get<CSharpCodeStyleSettings>().SpacesSettings2015.AfterComma.Value = false;

                Assert.Equal("void M(int a, int b) { }", withSpace);
                Assert.Equal("void M(int a,int b) { }", CodeStyleSettingsHelper.FormatPreviewText(service, data, Text, "C#"));
            }
        }

        private class Dialog : IConfigurationDialog
        {
            /// <summary>
            /// Records each distinct page key in the order it is first seen.
            /// </summary>
            public readonly List<string> Pages = new List<string>();

            public bool AddOrRemoveModifiedOption<T>(ISettingsOption<T> option, T value, bool isModified, string pageKey)
            {
                // The value is written straight into the option, so the tests can read view model
                // changes from the option objects.
                option.Value = value;
                if (!this.Pages.Contains(pageKey))
                {
                    this.Pages.Add(pageKey);
                }

                return true;
            }

            public void RegisterModifiedOption(ISettingsOption option, string pageKey)
            {
            }

            public bool TryUnregisterModifiedOption(ISettingsOption option, string pageKey)
            {
                return false;
            }
        }
    }
}
