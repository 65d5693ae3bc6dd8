namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Specifies the action performed on a command.
    /// </summary>
    public enum ExecuteAction
    {
        Execute,
        Undo,
        Redo
    }
}
