namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    /// <summary>
    /// Defines an interface for a visual ruler tick.
    /// </summary>
    public interface IRulerItemContainer
    {
        ///<summary>
        ///Gets or sets the <c>RulerScaleItem</c>.
        ///</summary>
        RulerScaleItem DataItem
        {
            // Links a visual tick to the ruler item that describes it.
            get;set;
        }
    }
}
