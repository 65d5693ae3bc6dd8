/*
 * Ribbon button whose effective size, image and two-row caption are recomputed whenever its
 * dependency properties change. Changes to Size, CollapseToSmall or CollapseToMedium, and calls to
 * SetVariant, recompute CurrentSize through RibbonButtonUtils.GetButtonSize, using the group
 * variant stored by the last SetVariant call. A CurrentSize change then reapplies the image,
 * re-splits Text into TextRow1/TextRow2 and updates the text state. Template parts are cached in
 * OnApplyTemplate, and until then the cached element fields are null and are passed to the helpers
 * that way.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Telerik.Windows.Controls.Input;
using Telerik.Windows.Controls.RibbonView;
using Telerik.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace Telerik.Windows.Controls
{
    [TelerikToolboxCategory("Navigation")]
    public class RadRibbonButton : RadButton, IRibbonButton, IVariantControl
    {
        #region Fields

        /// <summary>
        /// Output of ApplyText, bound by the template. Only the private setter writes it.
        /// </summary>
        public static readonly DependencyProperty TextRow2Property = DependencyProperty.Register("TextRow2", typeof(string), typeof(RadRibbonButton), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty TextRow1Property = DependencyProperty.Register("TextRow1", typeof(string), typeof(RadRibbonButton), new PropertyMetadata(string.Empty));
        /// <summary>
        /// A Text change re-splits the caption and then refreshes the text state.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(RadRibbonButton), new PropertyMetadata(string.Empty, OnTextChanged));
        public static readonly DependencyProperty SmallImageProperty = DependencyProperty.Register("SmallImage", typeof(ImageSource), typeof(RadRibbonButton), new PropertyMetadata(null, OnSmallImageChanged));
        public static readonly DependencyProperty LargeImageProperty = DependencyProperty.Register("LargeImage", typeof(ImageSource), typeof(RadRibbonButton), new PropertyMetadata(null, OnLargeImageChanged));
        /// <summary>
        /// Size, CollapseToSmall and CollapseToMedium share OnButtonSizeChanged, so changing any of
        /// the three recomputes CurrentSize.
        /// </summary>
        public static readonly DependencyProperty SizeProperty = DependencyProperty.Register("Size", typeof(ButtonSize), typeof(RadRibbonButton), new PropertyMetadata(ButtonSize.Medium, OnButtonSizeChanged));
        /// <summary>
        /// WPF raises the changed callback only when the value really changes. If a recomputation
        /// gives the same size, the image and text are not refreshed.
        /// </summary>
        public static readonly DependencyProperty CurrentSizeProperty = DependencyProperty.Register("CurrentSize", typeof(ButtonSize), typeof(RadRibbonButton), new PropertyMetadata(ButtonSize.Medium, OnButtonCurrentSizeChanged));
        /// <summary>
        /// Changing IsAutoSize only reapplies the image. The text is left alone.
        /// </summary>
        public static readonly DependencyProperty IsAutoSizeProperty = DependencyProperty.Register("IsAutoSize", typeof(bool), typeof(RadRibbonButton), new PropertyMetadata(true, OnIsAutoSizeChanged));
        public static readonly DependencyProperty SplitTextProperty = DependencyProperty.Register("SplitText", typeof(bool), typeof(RadRibbonButton), new PropertyMetadata(true, OnSplitTextChanged));
        public static readonly DependencyProperty CollapseToSmallProperty = DependencyProperty.Register("CollapseToSmall", typeof(CollapseThreshold), typeof(RadRibbonButton), new PropertyMetadata(CollapseThreshold.Never, OnButtonSizeChanged));
        public static readonly DependencyProperty CollapseToMediumProperty = DependencyProperty.Register("CollapseToMedium", typeof(CollapseThreshold), typeof(RadRibbonButton), new PropertyMetadata(CollapseThreshold.Never, OnButtonSizeChanged));

        #endregion

        #region Constructors

        public RadRibbonButton()
            : base()
        {
        }

        static RadRibbonButton()
        {
            // Points the theme lookup at RadRibbonButton rather than the RadButton base type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadRibbonButton), new FrameworkPropertyMetadata(typeof(RadRibbonButton)));
        }

        #endregion

        /// <summary>
        /// Exposes the cached template TextBlock. It is null before OnApplyTemplate or when the
        /// template has no part with that name.
        /// </summary>
        TextBlock IRibbonButton.TextRow1Element
        {
            get
            {
                return this.textRow1;
            }
        }

        TextBlock IRibbonButton.TextRow2Element
        {
            get
            {
                return this.textRow2;
            }
        }

        #region Public Properties

        /// <summary>
        /// Gets or sets the Text for the RadRibbonButton.
        /// Text is displayed if not empty.
        /// </summary>
        public string Text
        {
            get { return (string)this.GetValue(TextProperty); }
            set { this.SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Gets the SmallImage for the RadRibbonButton.
        /// SmallImage is displayed in Small and SmallWithText states.
        /// </summary>
        public ImageSource SmallImage
        {
            get { return (ImageSource)this.GetValue(SmallImageProperty); }
            set { this.SetValue(SmallImageProperty, value); }
        }

        /// <summary>
        /// Gets or sets the LargeImage for the RadRibbonButton.
        /// LargeImage is displayed in Medium and Large states.
        /// </summary>
        public ImageSource LargeImage
        {
            get { return (ImageSource)this.GetValue(LargeImageProperty); }
            set { this.SetValue(LargeImageProperty, value); }
        }

        /// <summary>
        /// Gets or sets the size of the RadRibbonButton.
        /// </summary>
        public ButtonSize Size
        {
            get { return (ButtonSize)this.GetValue(SizeProperty); }
            set { this.SetValue(SizeProperty, value); }
        }

        public bool SplitText
        {
            get { return (bool)GetValue(SplitTextProperty); }
            set { SetValue(SplitTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets the RibbonView Width threshold when the variant should switch to Small.
        /// </summary>
        public CollapseThreshold CollapseToSmall
        {
            get { return (CollapseThreshold)GetValue(CollapseToSmallProperty); }
            set { SetValue(CollapseToSmallProperty, value); }
        }

        /// <summary>
        /// Gets or sets the RibbonView Width threshold when the variant should switch to Medium.
        /// </summary>
        public CollapseThreshold CollapseToMedium
        {
            get { return (CollapseThreshold)GetValue(CollapseToMediumProperty); }
            set { SetValue(CollapseToMediumProperty, value); }
        }
        /// <summary>
        /// Determines whether the RadRibbonButton will automatically update its LargeImage according to its size;
        /// </summary>
        public bool IsAutoSize
        {
            get { return (bool)this.GetValue(IsAutoSizeProperty); }
            set { this.SetValue(IsAutoSizeProperty, value); }
        }

        /// <summary>
        /// Written only by ApplyText from Text, CurrentSize and SplitText. Setting it from outside
        /// is not possible.
        /// </summary>
        public string TextRow1
        {
            get { return (string)this.GetValue(TextRow1Property); }
            private set { this.SetValue(TextRow1Property, value); }
        }

        public string TextRow2
        {
            get { return (string)this.GetValue(TextRow2Property); }
            private set { this.SetValue(TextRow2Property, value); }
        }

        /// <summary>
        /// Gets or sets the current RibbonView variant.
        /// </summary>
        public ButtonSize CurrentSize
        {
            // Computed value: set only by SetVariant and OnButtonSizeChanged. Size is the
            // requested size, and this holds the result after the group variant is taken into
            // account.
            get { return (ButtonSize)this.GetValue(CurrentSizeProperty); }
            internal set { this.SetValue(CurrentSizeProperty, value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes
        /// (such as a rebuilding layout pass) call ApplyTemplate. In simplest terms, this means the method
        /// is called just before a UI element displays in an application. For more information, see
        /// Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Missing template parts come back null through the as casts. The fields must be
            // cached before ChangeTextState and ApplyImage run, because both receive them.
            base.OnApplyTemplate();
            this.imageElement = this.GetTemplateChild("Image") as System.Windows.Controls.Image;
            this.textRow1 = this.GetTemplateChild("textRow1") as TextBlock;
            this.textRow2 = this.GetTemplateChild("textRow2") as TextBlock;
            this.firstRowContainer = this.GetTemplateChild("FirstRowContainer") as FrameworkElement;
            RibbonButtonUtils.ChangeTextState(this, firstRowContainer);
            RibbonButtonUtils.ApplyImage(this.imageElement, this, this.IsAutoSize);
        }

        /// <summary>
        /// The variant is stored so that later Size or CollapseTo changes can recompute CurrentSize
        /// against the same group variant.
        /// </summary>
        public void SetVariant(RibbonGroupVariant variant)
        {
            this.groupVariant = variant;
            this.CurrentSize = RibbonButtonUtils.GetButtonSize(this, this.groupVariant);
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Also registers the default style key with StyleManager once the control is
            // initialized.
            StyleManager.SetDefaultStyleKey(this, typeof(RadRibbonButton));
        }

        #endregion

        #region Private Properties

        private System.Windows.Controls.Image imageElement;
        /// <summary>
        /// Last variant passed to SetVariant. It keeps its default value until SetVariant is first
        /// called.
        /// </summary>
        private RibbonGroupVariant groupVariant;
        private TextBlock textRow1;
        private TextBlock textRow2;
        private FrameworkElement firstRowContainer;

        #endregion

        #region Image changed handlers

        /// <summary>
        /// All image-related callbacks pass the cached Image element, which may still be null
        /// before the template is applied.
        /// </summary>
        private static void OnIsAutoSizeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonButton source = (RadRibbonButton)sender;
            RibbonButtonUtils.ApplyImage(source.imageElement, source, source.IsAutoSize);
        }

        private static void OnTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonButton source = (RadRibbonButton)sender;
            source.ApplyText();
            RibbonButtonUtils.ChangeTextState(source, source.firstRowContainer);
        }

        private static void OnSmallImageChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonButton source = sender as RadRibbonButton;
            RibbonButtonUtils.ApplyImage(source.imageElement, source, source.IsAutoSize);
        }

        private static void OnLargeImageChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonButton source = sender as RadRibbonButton;
            RibbonButtonUtils.ApplyImage(source.imageElement, source, source.IsAutoSize);
        }

        /// <summary>
        /// Example: setting Size to Large calls GetButtonSize with the stored variant. Only if the
        /// result differs from the current CurrentSize does OnButtonCurrentSizeChanged follow.
        /// </summary>
        private static void OnButtonSizeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonButton source = (RadRibbonButton)sender;
            source.CurrentSize = RibbonButtonUtils.GetButtonSize(source, source.groupVariant);
        }

        /// <summary>
        /// Order matters: ApplyText updates TextRow1/TextRow2 before ChangeTextState is called, so
        /// the state helper sees the rows for the new size.
        /// </summary>
        private static void OnButtonCurrentSizeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonButton source = sender as RadRibbonButton;
            if (source != null)
            {
                RibbonButtonUtils.ApplyImage(source.imageElement, source, source.IsAutoSize);
                source.ApplyText();
                RibbonButtonUtils.ChangeTextState(source, source.firstRowContainer);
            }
        }

        /// <summary>
        /// Re-splits the caption only. The text state is not refreshed here.
        /// </summary>
        private static void OnSplitTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((RadRibbonButton)sender).ApplyText();
        }

        #endregion

        #region Private members

        /// <summary>
        /// The out targets start empty. ApplyText runs only from the Text, SplitText and
        /// CurrentSize callbacks, so TextRow1/TextRow2 stay empty until one of those fires.
        /// </summary>
        private void ApplyText()
        {
            string row1 = string.Empty;
            string row2 = string.Empty;
            RibbonButtonUtils.SplitText(this.Text, this.CurrentSize, this.SplitText, out row1, out row2);
            this.TextRow1 = row1;
            this.TextRow2 = row2;
        }

        #endregion
    }
}
