/*
 * Forces Visual Studio's option to qualify member access with this or Me to true for one language
 * while the JustCode application runs, and puts back the earlier value when it stops. The
 * constructor resolves the services, maps the language name, subscribes to the start and stop
 * events and tries to apply the change at once. EnsureInitialized runs again on each start, and
 * the initialized flag makes the saved value be captured only once per start and stop cycle, so a
 * repeat call never overwrites it with true.
 */
using EnvDTE;
using System;
using Telerik.JustCode.BaseClassLibraryExtensions;
using Telerik.JustCode.Services;
using Telerik.JustCode.Settings;

namespace Telerik.JustCode.RoslynCSharpWarnings.ThisQualifierUsage
{
    internal class VsQualifyThisSettingController
    {
        private readonly Telerik.JustCode.Settings.IApplicationStateService applicationStateService;
        private readonly EnvDTE._DTE applicationObject;
        private readonly Telerik.JustCode.Common.Language language;

        /// <summary>
        /// The option's value as read before it was set to true; it is only meaningful while
        /// initialized is true.
        /// </summary>
        private bool initialValue;
        private bool initialized;

        public VsQualifyThisSettingController(string languageName)
        {
            this.applicationStateService = JustCodeApplication.Instance.ServiceContainer.ApplicationStateService;
            this.applicationObject = JustCodeApplication.Instance.ServiceContainer.ApplicationService.ApplicationObject;
            this.language = GetLanguage(languageName);

            JustCodeApplication.Instance.ApplicationStarted += OnApplicationStarted;
            JustCodeApplication.Instance.ApplicationStoped += OnApplicationStopped;

            EnsureInitialized();
        }

        private void EnsureInitialized()
        {
            // Does nothing before the application has started; OnApplicationStarted retries later.
            if (JustCodeApplication.Instance.IsApplicationStarted && !initialized)
            {
                var qualifyThisProperty = applicationObject.GetQualifyMemberAccessWithThisOrMeProperty(this.language);
                // The option is set to true only when its current value converts to a boolean;
                // otherwise it is left as is, initialized stays false and stopping restores
                // nothing.
                if (VSBooleanSettingsConverter.TryConvert(qualifyThisProperty.Value, out this.initialValue))
                {
                    qualifyThisProperty.Value = true;
                    initialized = true;
                }
            }
        }

        private void OnApplicationStarted(object sender, System.EventArgs e)
        {
            EnsureInitialized();
        }

        private void OnApplicationStopped(object sender, System.EventArgs e)
        {
            // Only a value this controller overwrote is put back.
            if (initialized)
            {
                var qualifyThisProperty = applicationObject.GetQualifyMemberAccessWithThisOrMeProperty(this.language);
                qualifyThisProperty.Value = this.initialValue;

                // Cleared so the next start saves the option's value afresh.
                initialized = false;
            }
        }

        /// <summary>
        /// Maps the Roslyn language names "C#" and "Visual Basic"; any other name throws
        /// ArgumentException, which surfaces from the constructor.
        /// </summary>
        private static Telerik.JustCode.Common.Language GetLanguage(string languageName)
        {
            switch (languageName)
            {
                case "C#":
                    return Telerik.JustCode.Common.Language.CSharp;
                case "Visual Basic":
                    return Telerik.JustCode.Common.Language.VisualBasic;
            }

            throw new ArgumentException(string.Format("Unsupported language: {0}", languageName));
        }
    }
}
