/*
 * Tests SettingsService. Registered setting types resolve to one cached instance, unregistered
 * ones to null, and OnSettingsChanged raises SettingsChanged. Fields marked for dynamic defaults
 * are filled from default-value providers composed through MEF; here those providers build hint
 * and marker dictionaries from code-marker group definitions and the engine's frontend groups. The
 * last test checks which keys CustomDiffMergeDictionary reports as differing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Data;
using Telerik.JustCode.CommonSettings;
using Telerik.JustCode.Settings;
using Telerik.JustCode.Settings.Collections;
using Xunit;

namespace Extension.Tests.Part015
{
    public class SettingsServiceTests
    {
        [Fact]
        public void RegisteredTypesGiveOneInstanceEachAndOthersGiveNull()
        {
            var service = new SettingsService();
            service.RegisterUserSettingObjectTypes(new[] { typeof(VisualAidSettings) });
            // User and solution-shared registration are separate calls, but Get resolves types
            // from both.
            service.RegisterSolutionSharedSettingObjectTypes(new[] { typeof(NavigationSettings) });

            var visualAid = service.Get<VisualAidSettings>();
            Assert.NotNull(visualAid);
            // Get and GetSettingObject return the very same object, so the instance is created
            // once and cached.
            Assert.Same(visualAid, service.GetSettingObject<VisualAidSettings>());
            // A newly created NavigationSettings has GoToUsageNavigateOnOneResult set to true.
            Assert.True(service.Get<NavigationSettings>().GoToUsageNavigateOnOneResult);
            // LoggingSettings was not registered, so the service returns null instead of creating
            // it.
            Assert.Null(service.Get<LoggingSettings>());

            int changes = 0;
            service.SettingsChanged += (s, e) => changes++;
            service.OnSettingsChanged();
            Assert.Equal(1, changes);
        }

        [Fact]
        public void DynamicDefaultFieldsTakeTheValueOfTheProvidersThatPickHintAndErrorGroups()
        {
            // The providers are composed the way the start composes them: over the settings
            // assembly, with the code-marker definitions and the engine's language support.
            var catalog = new AggregateCatalog(new AssemblyCatalog(typeof(HintsOption).Assembly), new TypeCatalog(typeof(MarkerDefinition)));
            using (var container = new CompositionContainer(catalog))
            {
                container.ComposeExportedValue<IEngineLanguageSupport>(new LanguageSupport());
                // Providers are keyed by the type they fill; ToDictionary would throw if two
                // composed providers shared a target type.
                var providers = container.GetExportedValues<IDefaultValueProvider>().ToDictionary(p => p.TargetType);

                var service = new SettingsService();
                service.RegisterUserSettingObjectTypes(new[] { typeof(MarkerSettings) });
                // The field is bound by name through reflection, so the string must match the
                // public field in MarkerSettings.
                service.RegisterDefaultValueProvider(typeof(MarkerSettings).GetField("Hints"), providers[typeof(HintsOption)]);
                service.RegisterDefaultValueProvider(typeof(MarkerSettings).GetField("Markers"), providers[typeof(CodeMarkersAppearanceOption)]);

                var settings = service.Get<MarkerSettings>();
                // Only groups with the Hint appearance go into Hints, keyed as language plus "."
                // plus name; the hint's value is false, taken from its definition.
                Assert.Equal(new[] { "C#.hint" }, settings.Hints.Value.Keys.ToArray());
                Assert.False(settings.Hints.Value["C#.hint"].Value);
                // The C# error group, defined with true, shows as an error. The hidden warning,
                // defined with false, is not shown. The JS frontend warning, defined with true,
                // shows as a warning.
                Assert.Equal(WarningDisplayOption.ShowAsError, settings.Markers.Value["C#.error"].Value);
                Assert.Equal(WarningDisplayOption.DontShow, settings.Markers.Value["C#.hidden"].Value);
                Assert.Equal(WarningDisplayOption.ShowAsWarning, settings.Markers.Value["JS.frontend"].Value);
                // Error, hidden and frontend make three; the hint and the UpArrow group are not
                // part of the marker appearance dictionary.
                Assert.Equal(3, settings.Markers.Value.Count);
            }
        }

        [Fact]
        public void DifferingValuesListChangedAndMissingKeysOnly()
        {
            var mine = new CustomDiffMergeDictionary<string, int> { { "a", 1 }, { "b", 2 }, { "c", 3 } };
            var other = new CustomDiffMergeDictionary<string, int> { { "a", 1 }, { "b", 5 }, { "d", 4 } };

            // "a" is equal and left out; "b" differs and is listed as (2, 5); "c" is missing from
            // other and is listed as (3, 0), with int's default standing in for the absent value;
            // "d" exists only in other and is not listed.
            var diff = mine.GetDifferingValues(other);

            Assert.Equal(new[] { "b", "c" }, diff.Keys.OrderBy(k => k).ToArray());
            Assert.Equal(new KeyValuePair<int, int>(2, 5), diff["b"]);
            Assert.Equal(new KeyValuePair<int, int>(3, 0), diff["c"]);
        }

        /// <summary>
        /// Settings object whose two fields have no static default and are filled by the providers
        /// registered for them.
        /// </summary>
        public class MarkerSettings : IUserSettingsObject, IDynamicDefaultValueSetting
        {
            [DymanicDefaultValue]
            public HintsOption Hints;

            [DymanicDefaultValue]
            public CodeMarkersAppearanceOption Markers;
        }

        /// <summary>
        /// Exported so the providers composed from the catalog above can pick up these groups.
        /// </summary>
        [Export(typeof(ICodeMarkerGroupDefinition))]
        public class MarkerDefinition : ICodeMarkerGroupDefinition
        {
            public IEnumerable<CodeMarkerGroup> CodeMarkerGroups
            {
                get
                {
                    yield return CodeMarkerGroup.Define("C#", "hint", CodeMarkerAppearance.Hint, "A hint", false, "{0}");
                    yield return CodeMarkerGroup.Define("C#", "error", CodeMarkerAppearance.Error, "An error", true, "{0}");
                    yield return CodeMarkerGroup.Define("C#", "hidden", CodeMarkerAppearance.Warning, "A hidden warning", false, "{0}");
                    // This group uses the overload that takes a command name instead of an enabled
                    // flag and a format, and it ends up in neither dictionary.
                    yield return CodeMarkerGroup.Define("C#", "arrow", CodeMarkerAppearance.UpArrow, "Base types", "FindBaseTypes");
                }
            }
        }

        /// <summary>
        /// Composed into the container as an exported value, so the providers also see the
        /// frontend's marker groups.
        /// </summary>
        private class LanguageSupport : IEngineLanguageSupport
        {
            public IEnumerable<CodeMarkerGroup> FrontendCodeMarkerGroups
            {
                get { yield return CodeMarkerGroup.Define("JS", "frontend", CodeMarkerAppearance.Warning, "Frontend", true, "{0}"); }
            }
        }
    }
}
