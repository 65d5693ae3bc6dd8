/*
 * Keeps the RadHorizontalDataAxis behaviour but gives this type its own default style key.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Obsolete. Use RadHorizontalDataAxis instead.
    /// </summary>
    [Obsolete("This class is obsolete and will be removed. Use RadHorizontalDataAxis instead.")]
    public sealed class RadDataAxis : RadHorizontalDataAxis
    {
        static RadDataAxis()
        {
            // Theme lookup uses a style keyed to RadDataAxis. StyleManager's key is set the same
            // way after base initialization.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(RadDataAxis),
                new FrameworkPropertyMetadata(typeof(RadDataAxis)));
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            StyleManager.SetDefaultStyleKey(this, typeof(RadDataAxis));
        }
    }
}
