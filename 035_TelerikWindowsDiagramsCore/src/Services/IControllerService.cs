namespace Telerik.Windows.Diagrams.Core
{
    using System.Windows;

    /// <summary>
    /// Creates the shapes and connections the tools draw, with the commands that add them.
    /// </summary>
    public interface IControllerService
    {
        IConnection CreateConnection(IShape source, IShape target);

        IConnection CreateConnection(Point startPoint, Point endPoint);

        ICommand BeginConnectionCreation(IConnection connection);

        ICommand CompleteConnectionCreation(IConnection connection);

        ITextShape CreateTextShape();

        IGeometryShape CreateGeometryShape(ref ICommand command);

        ICommand BeginShapeCreation(IShape shape);

        ICommand CompleteShapeCreation(IShape shape);
    }
}
