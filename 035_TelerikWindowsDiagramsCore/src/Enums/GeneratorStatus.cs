namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Specifies the state of a container generator; an idle generator has its containers generated.
    /// </summary>
    public enum GeneratorStatus
    {
        ContainersGenerated,
        GeneratingContainers,
        Error
    }
}
