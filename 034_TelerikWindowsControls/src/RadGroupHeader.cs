/*
 * A content control whose default style key is set to its own type, both in static metadata and,
 * through StyleManager, once it is initialized.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public class RadGroupHeader : ContentControl
    {
        static RadGroupHeader()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadGroupHeader), new FrameworkPropertyMetadata(typeof(RadGroupHeader)));
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            StyleManager.SetDefaultStyleKey(this, typeof(RadGroupHeader));
        }
    }
}
