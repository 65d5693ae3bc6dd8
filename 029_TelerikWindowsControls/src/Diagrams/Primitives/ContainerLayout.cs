namespace Telerik.Windows.Controls.Diagrams.Primitives
{
    /// <summary>
    /// The flag that indicates if the container will calculate its sizes automatically or not (fixed).
    /// </summary>
    public enum ContainerLayout
    {
        /// <summary>
        /// The container will have fixed width and height.
        /// </summary>
        Fixed,

        /// <summary>
        /// The container will fit its content based on a calculation.
        /// </summary>
        Auto,
    }
}
