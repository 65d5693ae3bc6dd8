namespace Telerik.Windows.Diagrams.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Holds the diagram tools, activates them by name and routes the mouse and keyboard input to them.
    /// </summary>
    public interface IToolService
    {
        /// <summary>
        /// Gets or sets the name of the primary tool; setting it activates that tool.
        /// </summary>
        string PrimaryTool { get; set; }

        bool IsMouseDown { get; }

        bool IsControlDown { get; }

        void ActivateTool(string name);

        void ActivatePrimaryTool();

        ToolBase FindTool(string name);

        bool MouseDown(PointerArgs e);

        bool MouseMove(PointerArgs e);

        bool MouseUp(PointerArgs e);

        bool MouseDoubleClick(PointerArgs e);

        bool KeyDown(KeyArgs e);

        bool KeyUp(KeyArgs e);
    }

    /// <summary>
    /// Holds the diagram tools, activates them by name and routes the mouse and keyboard input to them.
    /// The pointer tool comes first, so it sees each input before a tool it activates does.
    /// </summary>
    public class ToolService : GraphServiceBase, IToolService
    {
        private readonly List<ToolBase> tools;
        private string primaryTool;
        private ToolBase activeTool;

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolService"/> class with all the diagram tools.
        /// </summary>
        public ToolService(IGraphInternal graph, IGraphServiceLocator serviceLocator)
            : base(graph)
        {
            this.tools = new List<ToolBase>
            {
                new PointerTool(),
                new PanningTool(),
                new ConnectionTool(),
                new TextTool(),
                new PencilTool(),
                new PathTool(),
                new DraggingTool(),
                new ManipulationTool(ManipulationTool.ToolNameNWSE),
                new ManipulationTool(ManipulationTool.ToolNameNESW),
                new ManipulationTool(ManipulationTool.ToolNameSENW),
                new ManipulationTool(ManipulationTool.ToolNameSWNE),
                new ManipulationTool(ManipulationTool.ToolNameRotation),
                new ConnectionManipulationTool(),
                new RectangleSelectionTool()
            };

            foreach (ToolBase tool in this.tools)
            {
                tool.Graph = graph;
                tool.ToolService = this;
                tool.Initialize(serviceLocator);
            }

            this.PrimaryTool = PointerTool.ToolName;
        }

        /// <summary>
        /// Gets or sets the name of the primary tool; setting it activates that tool.
        /// </summary>
        public string PrimaryTool
        {
            get
            {
                return this.primaryTool;
            }

            set
            {
                this.primaryTool = value;
                this.ActivatePrimaryTool();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the left mouse button is down.
        /// </summary>
        public bool IsMouseDown { get; private set; }

        /// <summary>
        /// Gets a value indicating whether a Control key is down.
        /// </summary>
        public bool IsControlDown { get; private set; }

        /// <summary>
        /// Gets the point of the last mouse press, in diagram coordinates.
        /// </summary>
        internal Point MouseDownPoint { get; private set; }

        /// <summary>
        /// Finds a tool by its name.
        /// </summary>
        public ToolBase FindTool(string name)
        {
            return this.tools.FirstOrDefault(t => t.Name == name);
        }

        /// <summary>
        /// Activates the tool of the given name and shows its cursor; an unknown name changes nothing.
        /// </summary>
        public void ActivateTool(string name)
        {
            ToolBase tool = this.FindTool(name);
            if (tool == null || tool == this.activeTool)
            {
                return;
            }

            ToolBase oldTool = this.activeTool;
            this.activeTool = tool;
            if (oldTool != null)
            {
                oldTool.SetIsActive(false);
            }

            tool.SetIsActive(true);
            this.Graph.Cursor = tool.Cursor;
        }

        /// <summary>
        /// Activates the primary tool.
        /// </summary>
        public void ActivatePrimaryTool()
        {
            this.ActivateTool(this.primaryTool);
        }

        public bool MouseDown(PointerArgs e)
        {
            this.IsMouseDown = true;
            this.MouseDownPoint = e.TransformedPoint;
            return this.Route<IMouseListener>(l => l.MouseDown(e));
        }

        public bool MouseMove(PointerArgs e)
        {
            return this.Route<IMouseListener>(l => l.MouseMove(e));
        }

        public bool MouseUp(PointerArgs e)
        {
            bool handled = this.Route<IMouseListener>(l => l.MouseUp(e));
            this.IsMouseDown = false;
            return handled;
        }

        public bool MouseDoubleClick(PointerArgs e)
        {
            return this.Route<IMouseListener>(l => l.MouseDoubleClick(e));
        }

        public bool KeyDown(KeyArgs e)
        {
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                this.IsControlDown = true;
            }

            return this.Route<IKeyboardListener>(l => l.KeyDown(e));
        }

        public bool KeyUp(KeyArgs e)
        {
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                this.IsControlDown = false;
            }

            return this.Route<IKeyboardListener>(l => l.KeyUp(e));
        }

        /// <summary>
        /// Gives the input to every tool in turn, until one handles it. Each tool checks whether it is active; some
        /// also act while inactive, as the dragging tool does when it records the press point.
        /// </summary>
        private bool Route<TListener>(Func<TListener, bool> handle) where TListener : class
        {
            foreach (TListener listener in this.tools.OfType<TListener>().ToList())
            {
                if (handle(listener))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
