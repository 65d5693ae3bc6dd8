/*
 * Exercises the code style settings model directly, without an IDE. It covers option listings per
 * language, dotted-key lookup, values learned from samples and item group names. It also covers
 * migration of older ordering data, the StaticSequence holder, DataContract round trips and the
 * MEF-composed Roslyn preview formatter. Two helpers do the shared setup: Load deserialises
 * ordering XML and ComposePreviewFormatter builds the formatter from its assembly's catalog. Only
 * the StaticSequence test changes process-wide state.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using Telerik.JustCode.CodeStyleSettings.CSharp;
using Telerik.JustCode.CodeStyleSettings.Css;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.CodeStyleSettings.JavaScript;
using Telerik.JustCode.CodeStyleSettings.Less;
using Telerik.JustCode.CodeStyleSettings.PreviewFormatter;
using Telerik.JustCode.CodeStyleSettings.Roslyn.CSharp;
using Telerik.JustCode.CodeStyleSettings.Xaml;
using Telerik.JustCode.Common;
using Telerik.JustCode.Settings;
using Xunit;

namespace Extension.Tests.Part013
{
    public class CodeStyleSettingsTests
    {
        [Fact]
        public void EveryLanguageListsItsOptionsWithPreviews()
        {
            // Each language root must list at least one option. Any option with a non-empty
            // selected preview must show a different text when deselected.
            CodeStyleSettingsBase[] roots = { new CSharpCodeStyleSettings(), new JavaScriptCodeStyleSettings(), new CssCodeStyleSettings(), new LessCodeStyleSettings(), new XamlCodeStyleSettings() };
            foreach (var root in roots)
            {
                var options = root.GetAllCodeStyleOptions().ToList();
                Assert.NotEmpty(options);
                Assert.All(options.Where(o => o.SelectedPreview.Length > 0), o => Assert.NotEqual(o.SelectedPreview, o.DeselectedPreview));
            }

            var csharp = new CSharpCodeStyleSettings().GetAllCodeStyleOptions().ToList();
            // Option keys are dotted paths made of the settings group's property name and the
            // option's name.
            var afterComma = csharp.Single(o => o.Key.Key == "SpacesSettings.AnonymousClassSpaceAfterComma");
            Assert.Equal(typeof(LearnableBoolCodeStyleOption), afterComma.Type);
            Assert.Equal("C#CodeStyles", afterComma.PageKey);
            // Blank-line options are listed with numeric metadata rather than a plain on/off
            // choice.
            Assert.Contains(csharp, o => o is NumericCodeStyleOptionUIMetadata && o.Key.Key.StartsWith("BlankLines."));
            // Groups kept out of the UI are not listed.
            Assert.DoesNotContain(csharp, o => o.Key.Key.StartsWith("NewLines2015."));
        }

        [Fact]
        public void DottedKeysReadAndWriteTheOption()
        {
            var settings = new CSharpCodeStyleSettings();
            var key = new CodeStyleOptionKey("SpacesSettings.AnonymousClassSpaceAfterComma");

            // The same dotted key used for listing also writes through to the nested option.
            settings.SetFormatterOption(key, (LearnableBoolCodeStyleOption)false);

            Assert.False(settings.SpacesSettings.AnonymousClassSpaceAfterComma.Value);
            Assert.False(((LearnableBoolCodeStyleOption)settings.GetCodeStyleOption(key)).Value);
            // An unknown option name under a known group yields null instead of an exception.
            Assert.Null(settings.GetCodeStyleOption(new CodeStyleOptionKey("SpacesSettings.NoSuchOption")));
        }

        [Fact]
        public void LearnedValuesAreAdoptedOnlyOnAStrictMajority()
        {
            var settings = new CSharpCodeStyleSettings();
            var option = settings.SpacesSettings.AnonymousClassSpaceAfterComma;
            // Three false samples against one true give false a strict majority, so it is adopted.
            option.Learn(false);
            option.Learn(false);
            option.Learn(false);
            option.Learn(true);
            // One sample for each of two values is a tie, so SetToLearnedValue keeps the preset
            // Always.
            var tied = new LearnableEnumCodeStyleOption<ArrangeThisQualifierBehavior> { Value = ArrangeThisQualifierBehavior.Always };
            tied.Learn(ArrangeThisQualifierBehavior.AddAllThis);
            tied.Learn(ArrangeThisQualifierBehavior.RemoveAllThis);

            settings.SetAllLearnedValues();
            tied.SetToLearnedValue();

            Assert.False(option.Value);
            // An option with no learned samples keeps the default that a fresh settings object
            // has.
            Assert.True(settings.SpacesSettings.AnonymousClassSpaceBeforeComma.Value == new CSharpCodeStyleSettings().SpacesSettings.AnonymousClassSpaceBeforeComma.Value);
            Assert.Equal(ArrangeThisQualifierBehavior.Always, tied.Value);
        }

        [Fact]
        public void GroupNamesResolveAndUnknownNamesThrow()
        {
            // Known names resolve to a group; an unknown name or an empty string raises
            // ArgumentException.
            Assert.False(ItemGroupFactory.FromString("Methods").CanSplitByConstancy);
            Assert.Throws<ArgumentException>(() => ItemGroupFactory.FromString("Finalizers"));
            Assert.Throws<ArgumentException>(() => ItemGroupFactory.FromString(""));
        }

        [Fact]
        public void OldOrderingSettingsGetTheOperatorsGroupAfterTheLastMethodsGroup()
        {
            // Data without a version element counts as the older form, and loading inserts
            // Overloaded-Operators right after the last Methods group. With no Methods group the
            // operators go to the end. Data marked version 1 is kept as written.
            var methodsFirst = Load("<CSharpFormatterOrderingSettings><TypeElementOrder><ItemGroup><Name>Methods</Name></ItemGroup><ItemGroup><Name>Fields</Name></ItemGroup></TypeElementOrder></CSharpFormatterOrderingSettings>");
            var noMethods = Load("<CSharpFormatterOrderingSettings><TypeElementOrder><ItemGroup><Name>Fields</Name></ItemGroup></TypeElementOrder></CSharpFormatterOrderingSettings>");
            var current = Load("<CSharpFormatterOrderingSettings><version>1</version><TypeElementOrder><ItemGroup><Name>Methods</Name></ItemGroup></TypeElementOrder></CSharpFormatterOrderingSettings>");

            Assert.Equal(new[] { "Methods", "Overloaded-Operators", "Fields" }, methodsFirst.TypeElementOrder.Select(g => g.Name).ToArray());
            Assert.Equal(new[] { "Fields", "Overloaded-Operators" }, noMethods.TypeElementOrder.Select(g => g.Name).ToArray());
            Assert.Equal(new[] { "Methods" }, current.TypeElementOrder.Select(g => g.Name).ToArray());
        }

        [Fact]
        public void ConfiguringTheStaticSequenceTwiceKeepsOneInstance()
        {
            // The second Configure leaves the same StaticSequence instance in place and swaps its
            // items. Default keeps its own Static-then-Non-Static order regardless.
            StaticSequence.Configure(new System.Collections.Generic.List<string> { "Non-Static", "Static" });
            var configured = StaticSequence.Current;
            var second = new System.Collections.Generic.List<string> { "Static" };
            StaticSequence.Configure(second);

            Assert.Same(configured, StaticSequence.Current);
            Assert.Equal(new[] { "Static" }, StaticSequence.Current.Items.ToArray());
            Assert.Equal(new[] { "Static", "Non-Static" }, StaticSequence.Default.Items.ToArray());
        }

        [Fact]
        public void SettingsKeepTheirValuesThroughTheStoredForm()
        {
            // Changes are made in three kinds of nested option: a bool, a blank-lines range and a
            // naming prefix.
            var settings = new CSharpCodeStyleSettings();
            settings.SpacesSettings2015.AfterComma.Value = false;
            settings.BlankLines.BlankLinesAfterField.Value.BlankLinesAfterIfNextConstructIsDifferent.Update(2, 3);
            settings.NamingConventionsSettings.TypesNamingOption.Value[0].Prefix = "T";

            var serializer = new DataContractSerializer(typeof(CSharpCodeStyleSettings));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, settings);
            // The stream must be rewound before reading, or ReadObject would start at the end of
            // what was written.
            stream.Position = 0;
            var read = (CSharpCodeStyleSettings)serializer.ReadObject(stream);

            Assert.False(read.SpacesSettings2015.AfterComma.Value);
            Assert.Equal(2, read.BlankLines.BlankLinesAfterField.Value.BlankLinesAfterIfNextConstructIsDifferent.MinBlankLinesAfter);
            Assert.Equal(3, read.BlankLines.BlankLinesAfterField.Value.BlankLinesAfterIfNextConstructIsDifferent.MaxBlankLinesAfter);
            // The description is never set by the test, yet it is present after reading.
            Assert.Equal("If next construct is a field", read.BlankLines.BlankLinesAfterField.Value.BlankLinesAfterIfNextConstructIsSimilar.Description);
            Assert.Equal("T", read.NamingConventionsSettings.TypesNamingOption.Value[0].Prefix);
            Assert.Equal(settings.Ordering.TypeElementOrder.Select(g => g.Name), read.Ordering.TypeElementOrder.Select(g => g.Name));
        }

        [Fact]
        public void PreviewIsFormattedWithTheUsersCSharpStyle()
        {
            var formatter = ComposePreviewFormatter();
            var service = new SettingsService();
            // Registering the type lets service.Get return the settings instance that the
            // formatter reads on each Format call. That is why edits made between the two calls
            // show up in the second result.
            service.RegisterSolutionSharedSettingObjectTypes(new[] { typeof(CSharpCodeStyleSettings) });
            const string Code = "class A{\nvoid M(int a,int b){\nif(a>b){\nM(b,a);\n}\n}\n}";

            var byDefault = formatter.Format(Code, service, Language.CSharp);
            var settings = service.Get<CSharpCodeStyleSettings>();
            settings.NewLines2015.TypeDeclarationBracesNewLine.Value = false;
            settings.SpacesSettings2015.AfterComma.Value = false;
            settings.SpacesSettings2015.AroundBinaryOperator.Value = BinaryOperatorSpacingOptions.Remove;
            var changed = formatter.Format(Code, service, Language.CSharp);

            Assert.Contains("class A\n", byDefault.Replace("\r\n", "\n"));
            Assert.Contains("M(b, a)", byDefault);
            Assert.Contains("a > b", byDefault);
            Assert.Contains("class A {", changed);
            Assert.Contains("M(b,a)", changed);
            Assert.Contains("a>b", changed);
            // Only C# is accepted; Visual Basic raises ArgumentException.
            Assert.Throws<ArgumentException>(() => formatter.Format(Code, service, Language.VisualBasic));
        }

        private static IRoslynPreviewFormatter ComposePreviewFormatter()
        {
            // GetExportedValue needs exactly one export of the interface in the assembly catalog
            // and throws if there are none or several.
            var container = new CompositionContainer(new AssemblyCatalog(typeof(IRoslynPreviewFormatter).Assembly));
            return container.GetExportedValue<IRoslynPreviewFormatter>();
        }

        private static CSharpFormatterOrderingSettings Load(string xml)
        {
            var serializer = new DataContractSerializer(typeof(CSharpFormatterOrderingSettings));
            return (CSharpFormatterOrderingSettings)serializer.ReadObject(XmlReader.Create(new StringReader(xml)));
        }
    }
}
