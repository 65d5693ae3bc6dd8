using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Callback;
using Telerik.JustCode.Services;

namespace Telerik.JustCode.Services
{
    using System.Collections.Generic;

    /// <summary>A command of the extension's menus.</summary>
    public abstract class JustCodeCommand
    {
        public virtual string Identifier
        {
            get { return this.GetType().Name; }
        }

        public virtual string Text
        {
            get { return this.Identifier; }
        }

        public virtual bool IsVSCommand
        {
            get { return false; }
        }

        public void Execute(IJustCodeServiceContainer serviceContainer)
        {
            this.OnExecute(serviceContainer);
        }

        protected virtual void OnExecute(IJustCodeServiceContainer serviceContainer)
        {
        }
    }

    public class JustCodeCommandCollection : List<JustCodeCommand>
    {
    }

    /// <summary>A menu whose entries the extension fills while it runs.</summary>
    public class DynamicMenu
    {
        public DynamicMenu(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>Where a group shows in its dynamic menu: its order and column.</summary>
    public class DynamicMenuEntryLocation
    {
        public DynamicMenuEntryLocation(int priority, int column)
        {
            this.Priority = priority;
            this.Column = column;
        }

        public int Priority { get; private set; }

        public int Column { get; private set; }
    }

    public interface IJustCodeCommandGroup
    {
        IEnumerable<JustCodeCommand> Commands { get; }

        DynamicMenu DependantMenu { get; }

        DynamicMenuEntryLocation DynamicMenuEntryLocation { get; }

        bool ShouldShowVisalAidTag { get; }
    }

}

namespace Telerik.JustCode.UserInterface.Commands
{
    /// <summary>A command that holds further commands, shown as a submenu.</summary>
    public interface ICommandsCollectionHolder
    {
        bool IsExecutable { get; }

        Task<JustCodeCommandCollection> GetCommandsAsync(CancellationToken cancellationToken);
    }

    public class JustCodeCommandGroupsSet : List<IJustCodeCommandGroup>
    {
    }

    /// <summary>Fills the command groups of a dynamic menu before it shows.</summary>
    public interface ICommandsAggregator
    {
        DynamicMenu DependantMenu { get; }

        void UpdateCommands(IJustCodeServiceContainer serviceContainer);
    }
}

namespace Telerik.JustCode.Common.Roslyn.UIActions
{
    /// <summary>An action of the editor UI the host runs by name, such as "Format" or "Rename".</summary>
    public interface IUIActionService
    {
        void Initialize();

        void Execute(EditorSelection editorSelection);
    }

    public interface IUIActionServiceMetadata
    {
        string Name { get; }
    }

    /// <summary>Exports a UI action under its name.</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ExportUIActionServiceAttribute : ExportAttribute, IUIActionServiceMetadata
    {
        public ExportUIActionServiceAttribute(string name)
            : base(typeof(IUIActionService))
        {
            this.Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>The IDE's formatting preferences of its editor languages.</summary>
    public interface IVsFormatterOptionsHelper
    {
        VSFormatterOptions GetFormatterOptions();
    }

    /// <summary>Reads the IDE's editor formatting preferences through the host's helper.</summary>
    public class GlobalVSOptionsContext : VSOptionsCallback
    {
        private readonly IVsFormatterOptionsHelper helper;

        public GlobalVSOptionsContext(IVsFormatterOptionsHelper helper)
        {
            this.helper = helper;
        }

        public override VSFormatterOptions GetVSFormatterOptions()
        {
            return this.helper.GetFormatterOptions();
        }
    }
}

namespace Telerik.JustCode.UserInterface
{
    /// <summary>A UI part the host starts after composing it.</summary>
    public interface IUIModule
    {
        void Initialize();
    }
}

namespace Telerik.JustCode.Application.Services
{
    using System.Linq;

    /// <summary>The IDE's own composition container.</summary>
    public interface IVisualStudioCompontentsService
    {
        T GetExportedValue<T>();

        IEnumerable<Lazy<T, TMetadata>> GetExports<T, TMetadata>();
    }
}
