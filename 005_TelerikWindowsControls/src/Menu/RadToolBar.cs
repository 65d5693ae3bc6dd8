namespace Telerik.Windows.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// A tool bar that lets derived controls react when its overflow panel opens or closes.
    /// It keeps the tool bar's default style.
    /// </summary>
    [TelerikToolboxCategory("Navigation")]
    public class RadToolBar : ToolBar
    {
        static RadToolBar()
        {
            IsOverflowOpenProperty.OverrideMetadata(typeof(RadToolBar), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnIsOverflowOpenChanged)));
        }

        /// <summary>
        /// Called when <see cref="ToolBar.IsOverflowOpen"/> changes.
        /// </summary>
        protected virtual void OnIsOverflowOpened(bool oldValue, bool newValue)
        {
        }

        private static void OnIsOverflowOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadToolBar)d).OnIsOverflowOpened((bool)e.OldValue, (bool)e.NewValue);
        }
    }
}
