using System.Linq;
using System.Windows.Media;

namespace Telerik.Windows.Controls.Diagrams
{
    /// <summary>
    /// Keeps a transform group in the fixed order the diagram's code indexes it by: scale (0), skew (1),
    /// rotate (2) and translate (3).
    /// </summary>
    internal static class TransformExtensions
    {
        /// <summary>
        /// Fills the group with the four transforms, in order, unless it holds them already.
        /// </summary>
        public static void EnsureTransforms(this TransformGroup group)
        {
            var children = group.Children;
            if (children.Count == 4 && children[0] is ScaleTransform && children[1] is SkewTransform && children[2] is RotateTransform && children[3] is TranslateTransform)
            {
                return;
            }

            children.Clear();
            children.Add(new ScaleTransform());
            children.Add(new SkewTransform());
            children.Add(new RotateTransform());
            children.Add(new TranslateTransform());
        }

        /// <summary>
        /// Gets the rotation of the group, or null when it has none.
        /// </summary>
        public static RotateTransform GetRotateTransform(this TransformGroup group)
        {
            return group.Children.OfType<RotateTransform>().FirstOrDefault();
        }
    }
}
