namespace Telerik.Windows.Controls.Diagrams.Primitives
{
    using System;
    using System.Windows;

    /// <summary>
    /// Shows, next to the selection and in screen coordinates, a tip with the size, position or angle being
    /// changed, and the additional content that the diagram's AdditionalContentActivated handlers allow.
    /// </summary>
    public class ItemInformationAdorner : DiagramAdornerBase
    {
        /// <summary>
        /// Identifies the <see cref="InformationTip"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty InformationTipProperty = DependencyProperty.Register("InformationTip", typeof(object), typeof(ItemInformationAdorner), null);

        /// <summary>
        /// Identifies the <see cref="IsInformationTipVisible"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsInformationTipVisibleProperty = DependencyProperty.Register("IsInformationTipVisible", typeof(bool), typeof(ItemInformationAdorner), new PropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="IsAdditionalContentVisible"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsAdditionalContentVisibleProperty = DependencyProperty.Register("IsAdditionalContentVisible", typeof(bool), typeof(ItemInformationAdorner), new PropertyMetadata(false, OnIsAdditionalContentVisibleChanged));

        static ItemInformationAdorner()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ItemInformationAdorner), new FrameworkPropertyMetadata(typeof(ItemInformationAdorner)));
        }

        /// <summary>
        /// Occurs when <see cref="IsAdditionalContentVisible"/> changes.
        /// </summary>
        public event EventHandler IsAdditionalContentVisibleChanged;

        /// <summary>
        /// Gets or sets the tip shown while items are resized, moved or rotated.
        /// </summary>
        public object InformationTip
        {
            get { return this.GetValue(InformationTipProperty); }
            set { this.SetValue(InformationTipProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the information tip is shown.
        /// </summary>
        public bool IsInformationTipVisible
        {
            get { return (bool)this.GetValue(IsInformationTipVisibleProperty); }
            set { this.SetValue(IsInformationTipVisibleProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the additional content is shown.
        /// </summary>
        public bool IsAdditionalContentVisible
        {
            get { return (bool)this.GetValue(IsAdditionalContentVisibleProperty); }
            set { this.SetValue(IsAdditionalContentVisibleProperty, value); }
        }

        private static void OnIsAdditionalContentVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var adorner = (ItemInformationAdorner)d;
            if (adorner.IsAdditionalContentVisibleChanged != null)
            {
                adorner.IsAdditionalContentVisibleChanged(adorner, EventArgs.Empty);
            }
        }
    }
}
