/*
 * A plain holder of four double values, LineA through LineD, with no behavior.
 */
namespace Telerik.Windows.Controls.RibbonView.KeyTips
{
    internal class KeyTipsLineInfo
    {
        public double LineA { get; set; }

        public double LineB { get; set; }

        public double LineC { get; set; }

        public double LineD { get; set; }
    }
}
