/*
 * Declares the services the extension asks its host for and a container that resolves them.
 * JustCodeServiceContainer looks a service up first among the objects the host passed in and then
 * in the composition export provider. Its three named properties are shorthands for that same
 * GetService lookup. The remaining types are plain contracts: the editor, selection, command and
 * UI host interfaces, a formatter-language enum, and static holders that the host fills at
 * startup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Microsoft.VisualStudio.Text.Editor;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Data;
using Telerik.JustCode.Settings;

namespace Telerik.JustCode.Services
{
    public interface IJustCodeServiceContainer
    {
        ISettingsService SettingsService { get; }

        IApplicationStateService ApplicationStateService { get; }

        IApplicationService ApplicationService { get; }

        T GetService<T>() where T : class;
    }

    /// <summary>
    /// The services of the running application: those the host hands in, then the parts the
    /// extension's composition container exports.
    /// </summary>
    public class JustCodeServiceContainer : IJustCodeServiceContainer
    {
        /// <summary>
        /// Snapshot of the host objects with nulls removed, in the order given; when several
        /// implement the same interface, the earliest one is found first.
        /// </summary>
        private readonly List<object> hostServices;
        /// <summary>
        /// May be null, and then only the host objects are searched.
        /// </summary>
        private readonly ExportProvider exportProvider;

        public JustCodeServiceContainer(IEnumerable<object> hostServices, ExportProvider exportProvider)
        {
            // ToList copies the sequence once, so later changes to the caller's collection are not
            // seen; a null sequence makes Where throw ArgumentNullException.
            this.hostServices = hostServices.Where(s => s != null).ToList();
            this.exportProvider = exportProvider;
        }

        /// <summary>
        /// Not cached: each read repeats the GetService lookup, so it reflects whatever the
        /// providers return at that moment.
        /// </summary>
        public ISettingsService SettingsService
        {
            get { return this.GetService<ISettingsService>(); }
        }

        public IApplicationStateService ApplicationStateService
        {
            get { return this.GetService<IApplicationStateService>(); }
        }

        public IApplicationService ApplicationService
        {
            get { return this.GetService<IApplicationService>(); }
        }

        /// <summary>
        /// Host objects take precedence over exports. For example, if the host passed a settings
        /// object and the catalog also exports ISettingsService, the host's object is returned. The
        /// result is null when neither source has a T.
        /// </summary>
        public T GetService<T>() where T : class
        {
            var service = this.hostServices.OfType<T>().FirstOrDefault();
            if (service == null && this.exportProvider != null)
            {
                // GetExportedValues asks for every export of T, and the first in the provider's
                // order is kept.
                service = this.exportProvider.GetExportedValues<T>().FirstOrDefault();
            }

            return service;
        }
    }

    public interface IApplicationObjectProvider
    {
        EnvDTE._DTE ApplicationObject { get; }
    }

    public interface IApplicationService : IApplicationObjectProvider
    {
    }

    public enum VsFormatterLanguage
    {
        CSharp,
        VB,
        JavaScript,
        Html,
        Css,
        Xml
    }

    /// <summary>The IDE's editor: its open files, their text and views.</summary>
    public interface IEditorService
    {
        event EventHandler<FilePathEventArgs> FileActivated;

        event EventHandler<FilePathEventArgs> FileClosed;

        FilePath GetCurrentFile();

        string GetEditorFileContent(FilePath filePath, CodeSpan span);

        void ReplaceTextRegion(FilePath filePath, CodeSpan span, string text);

        ITextView GetOpenTextView(FilePath filePath);

        /// <summary>
        /// The language argument picks which of the IDE's formatting rules apply to the span.
        /// </summary>
        void FormatRegion(FilePath filePath, CodeSpan span, VsFormatterLanguage language);
    }

    public interface ISelectionContextService
    {
        SelectionContext GetCurrentSelection();
    }

    public interface ICommandService
    {
        void ExecuteCommand(Guid commandGroup, int commandId);
    }

    /// <summary>Where the extension shows its popups, find results, errors and progress in the IDE.</summary>
    public interface IUserInterfaceHost
    {
        void ShowPopup(string title, FilePath file, CodeSpan anchor, SourceEntity root, IList<SourceEntity> items);

        void ShowFindResults(string title, IList<SourceEntity> entities);

        void ShowError(string message);

        void ShowProgress(bool visible);

        void Select(FilePath file, CodeSpan span);
    }

    /// <summary>When a part is composed: at the start, or when a solution opens.</summary>
    public enum JustCodeCreationTime
    {
        /// <summary>
        /// Numbering starts at 1, so default(JustCodeCreationTime), which is 0, is not a named
        /// member.
        /// </summary>
        OnInitialization = 1
    }

    /// <summary>
    /// Process-wide settable values, null until the host assigns them.
    /// </summary>
    public static class JustCodeConfig
    {
        public static string JustCodeHomeDirectory { get; set; }

        public static string JustCodeMefCacheDirectory { get; set; }

        public static string ExtensionsFolderName { get; set; }
    }

    public static class JCEnvironment
    {
        /// <summary>
        /// Null until set, so readers of MajorVersion must run after the host has stored it.
        /// </summary>
        public static VisualStudioVersion VisualStudioVersion { get; set; }
    }

    /// <summary>The version of the IDE the extension runs in.</summary>
    public class VisualStudioVersion
    {
        public VisualStudioVersion(int majorVersion)
        {
            this.MajorVersion = majorVersion;
        }

        public int MajorVersion { get; private set; }
    }
}

namespace Telerik.JustCode.Settings
{
    /// <summary>The IDE state the extension saves between sessions.</summary>
    public interface IApplicationStateService
    {
    }
}
