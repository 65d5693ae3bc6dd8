namespace Telerik.Windows.Diagrams.Core
{
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Represents the arguments of a pointer event: the point on the surface and the same point in diagram coordinates.
    /// </summary>
    public class PointerArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PointerArgs"/> class.
        /// </summary>
        public PointerArgs(Point point, Point transformedPoint)
        {
            this.Point = point;
            this.TransformedPoint = transformedPoint;
        }

        /// <summary>
        /// Gets the point on the viewport.
        /// </summary>
        public Point Point { get; private set; }

        /// <summary>
        /// Gets the point in diagram coordinates.
        /// </summary>
        public Point TransformedPoint { get; private set; }
    }

    /// <summary>
    /// Represents the arguments of a keyboard event.
    /// </summary>
    public class KeyArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="KeyArgs"/> class.
        /// </summary>
        public KeyArgs(Key key, bool isFocusWithinItem = false)
        {
            this.Key = key;
            this.IsFocusWithinItem = isFocusWithinItem;
        }

        /// <summary>
        /// Gets the key.
        /// </summary>
        public Key Key { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the keyboard focus is within a diagram item.
        /// </summary>
        public bool IsFocusWithinItem { get; private set; }
    }

    /// <summary>
    /// Represents a tool that listens to the mouse.
    /// </summary>
    public interface IMouseListener
    {
        bool MouseDown(PointerArgs e);

        bool MouseMove(PointerArgs e);

        bool MouseUp(PointerArgs e);

        bool MouseDoubleClick(PointerArgs e);
    }

    /// <summary>
    /// Represents a tool that listens to the keyboard.
    /// </summary>
    public interface IKeyboardListener
    {
        bool KeyDown(KeyArgs key);

        bool KeyUp(KeyArgs key);
    }

    /// <summary>
    /// The base of the diagram tools.
    /// </summary>
    public abstract class ToolBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ToolBase"/> class.
        /// </summary>
        protected ToolBase(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Gets the name the tool service finds the tool by.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets or sets the graph the tool works on.
        /// </summary>
        public IGraphInternal Graph { get; set; }

        /// <summary>
        /// Gets or sets the tool service that owns the tool.
        /// </summary>
        public IToolService ToolService { get; set; }

        /// <summary>
        /// Gets a value indicating whether the tool is the active one.
        /// </summary>
        public bool IsActive { get; private set; }

        /// <summary>
        /// Gets or sets the cursor shown while the tool is active.
        /// </summary>
        public Cursor Cursor { get; set; }

        /// <summary>
        /// Hands the service locator to the tool.
        /// </summary>
        public virtual void Initialize(IGraphServiceLocator serviceLocator)
        {
        }

        internal void SetIsActive(bool isActive)
        {
            if (this.IsActive == isActive)
            {
                return;
            }

            this.IsActive = isActive;
            if (isActive)
            {
                this.OnActivated();
            }
            else
            {
                this.OnDeactivated();
            }
        }

        /// <summary>
        /// Called when the tool becomes active.
        /// </summary>
        protected virtual void OnActivated()
        {
        }

        /// <summary>
        /// Called when the tool stops being active.
        /// </summary>
        protected virtual void OnDeactivated()
        {
        }
    }

    /// <summary>
    /// The base of the tools that take the mouse as a primary tool.
    /// </summary>
    public abstract class PrimaryMouseToolBase : ToolBase, IMouseListener, IKeyboardListener
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PrimaryMouseToolBase"/> class.
        /// </summary>
        protected PrimaryMouseToolBase(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Gets or sets the item pressed on.
        /// </summary>
        public IDiagramItem HitItem { get; set; }

        /// <summary>
        /// Gets or sets the point a tool keeps as the start of its gesture.
        /// </summary>
        public Point? InitialPoint { get; set; }

        /// <summary>
        /// Gets or sets the connector active when the mouse was pressed.
        /// </summary>
        public IConnector ActiveConnector { get; set; }

        /// <summary>
        /// Gets the service locator.
        /// </summary>
        protected IGraphServiceLocator ServiceLocator { get; private set; }

        /// <summary>
        /// Gets the selection service.
        /// </summary>
        protected ISelectionService<IDiagramItem> SelectionService
        {
            get { return this.ServiceLocator.SelectionService; }
        }

        /// <summary>
        /// Gets the hit test service.
        /// </summary>
        protected IHitTestService HitTestService
        {
            get { return this.ServiceLocator.HitTestService; }
        }

        /// <summary>
        /// Keeps the service locator.
        /// </summary>
        public override void Initialize(IGraphServiceLocator serviceLocator)
        {
            this.ServiceLocator = serviceLocator;
        }

        /// <summary>
        /// Records the item under the mouse and the active connector.
        /// </summary>
        public virtual bool MouseDown(PointerArgs e)
        {
            if (this.IsActive)
            {
                this.HitItem = this.HitTestService.ItemUnderMouse;
                this.ActiveConnector = this.Graph.ActiveConnector;
            }

            return false;
        }

        public virtual bool MouseMove(PointerArgs e)
        {
            return false;
        }

        public virtual bool MouseUp(PointerArgs e)
        {
            return false;
        }

        public virtual bool MouseDoubleClick(PointerArgs e)
        {
            return false;
        }

        public virtual bool KeyDown(KeyArgs key)
        {
            return false;
        }

        public virtual bool KeyUp(KeyArgs key)
        {
            return false;
        }
    }
}
