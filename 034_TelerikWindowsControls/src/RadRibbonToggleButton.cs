/*
 * A toggle button for ribbon layouts whose displayed size, image and two text rows are derived
 * from its dependency properties. Changes to Size, CollapseToSmall or CollapseToMedium, and calls
 * to SetVariant, recompute CurrentSize through RibbonButtonUtils.GetButtonSize using the last
 * stored group variant. A changed CurrentSize then reapplies the image, re-splits Text into
 * TextRow1 and TextRow2, and refreshes the text state. The template part fields stay null until
 * OnApplyTemplate runs, and the helpers receive whatever those fields hold when a callback fires.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Controls.RibbonView;
using Telerik.Windows.Controls.RibbonView.Primitives;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// This toggle button should be used when it is in a Ribbon.
    /// </summary>
    [TelerikToolboxCategory("Navigation")]
	public class RadRibbonToggleButton : RadToggleButton, IRibbonButton, IVariantControl
	{
        /// <summary>
        /// TextRow1 and TextRow2 are outputs of ApplyText rather than inputs, and both start as
        /// empty strings.
        /// </summary>
        public static readonly DependencyProperty TextRow2Property = DependencyProperty.Register("TextRow2", typeof(string), typeof(RadRibbonToggleButton), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty TextRow1Property = DependencyProperty.Register("TextRow1", typeof(string), typeof(RadRibbonToggleButton), new PropertyMetadata(string.Empty));
        /// <summary>
        /// A Text change re-splits the text into the two rows and refreshes the text state.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(RadRibbonToggleButton), new PropertyMetadata(string.Empty, OnTextChanged));
        public static readonly DependencyProperty SmallImageProperty = DependencyProperty.Register("SmallImage", typeof(ImageSource), typeof(RadRibbonToggleButton), new PropertyMetadata(null, OnSmallImageChanged));
        public static readonly DependencyProperty LargeImageProperty = DependencyProperty.Register("LargeImage", typeof(ImageSource), typeof(RadRibbonToggleButton), new PropertyMetadata(null, OnLargeImageChanged));
        /// <summary>
        /// Size, CollapseToSmall and CollapseToMedium share OnButtonSizeChanged, so a change to any
        /// of them recomputes CurrentSize.
        /// </summary>
        public static readonly DependencyProperty SizeProperty = DependencyProperty.Register("Size", typeof(ButtonSize), typeof(RadRibbonToggleButton), new PropertyMetadata(ButtonSize.Medium, OnButtonSizeChanged));
        /// <summary>
        /// CurrentSize starts at Medium, and its callback is what drives the image, the text rows
        /// and the text state.
        /// </summary>
        public static readonly DependencyProperty CurrentSizeProperty = DependencyProperty.Register("CurrentSize", typeof(ButtonSize), typeof(RadRibbonToggleButton), new PropertyMetadata(ButtonSize.Medium, OnButtonCurrentSizeChanged));
        /// <summary>
        /// IsAutoSize defaults to true and is passed to every ApplyImage call.
        /// </summary>
        public static readonly DependencyProperty IsAutoSizeProperty = DependencyProperty.Register("IsAutoSize", typeof(bool), typeof(RadRibbonToggleButton), new PropertyMetadata(true, OnIsAutoSizeChanged));
        public static readonly DependencyProperty CollapseToSmallProperty = DependencyProperty.Register("CollapseToSmall", typeof(CollapseThreshold), typeof(RadRibbonToggleButton), new PropertyMetadata(CollapseThreshold.Never, OnButtonSizeChanged));
        public static readonly DependencyProperty CollapseToMediumProperty = DependencyProperty.Register("CollapseToMedium", typeof(CollapseThreshold), typeof(RadRibbonToggleButton), new PropertyMetadata(CollapseThreshold.Never, OnButtonSizeChanged));

        /// <summary>
        /// Template parts named "Image", "textRow1", "textRow2" and "FirstRowContainer"; each is
        /// null before the template is applied or when the part is missing or of another type.
        /// </summary>
        private Image imageElement;
        /// <summary>
        /// Group variant stored by SetVariant and null until then; every CurrentSize recomputation
        /// passes it to GetButtonSize.
        /// </summary>
        private RibbonGroupVariant groupVariant;
        private TextBlock textRow1;
        private TextBlock textRow2;
        private FrameworkElement firstRowContainer;

        /// <summary>
        /// Registers the type as its own default style key, so the theme style keyed on
        /// RadRibbonToggleButton is used.
        /// </summary>
        static RadRibbonToggleButton()
		{
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadRibbonToggleButton), new FrameworkPropertyMetadata(typeof(RadRibbonToggleButton)));
		}

        public RadRibbonToggleButton()
        {
        }

        /// <summary>
        /// Exposes the template TextBlocks to code that sees the button as an IRibbonButton; these
        /// return null before OnApplyTemplate.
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

        public string Text
        {
            get
            {
                return (string)this.GetValue(TextProperty);
            }
            set
            {
                this.SetValue(TextProperty, value);
            }
        }

        public ImageSource SmallImage
        {
            get
            {
                return (ImageSource)this.GetValue(SmallImageProperty);
            }
            set
            {
                this.SetValue(SmallImageProperty, value);
            }
        }

        public ImageSource LargeImage
        {
            get
            {
                return (ImageSource)this.GetValue(LargeImageProperty);
            }
            set
            {
                this.SetValue(LargeImageProperty, value);
            }
        }

        public ButtonSize Size
        {
            get
            {
                return (ButtonSize)this.GetValue(SizeProperty);
            }
            set
            {
                this.SetValue(SizeProperty, value);
            }
        }

        public CollapseThreshold CollapseToSmall
        {
            get
            {
                return (CollapseThreshold)this.GetValue(CollapseToSmallProperty);
            }
            set
            {
                this.SetValue(CollapseToSmallProperty, value);
            }
        }

        public CollapseThreshold CollapseToMedium
        {
            get
            {
                return (CollapseThreshold)this.GetValue(CollapseToMediumProperty);
            }
            set
            {
                this.SetValue(CollapseToMediumProperty, value);
            }
        }

        public bool IsAutoSize
        {
            get
            {
                return (bool)this.GetValue(IsAutoSizeProperty);
            }
            set
            {
                this.SetValue(IsAutoSizeProperty, value);
            }
        }

        /// <summary>
        /// Gets the top text element.
        /// </summary>
        public string TextRow1
        {
            get { return (string)this.GetValue(TextRow1Property); }
            // Only ApplyText writes this, from the split of Text for the current size.
            private set { this.SetValue(TextRow1Property, value); }
        }

        /// <summary>
        /// Gets the bottom text element.
        /// </summary>
        public string TextRow2
        {
            get { return (string)this.GetValue(TextRow2Property); }
            // Only ApplyText writes this, receiving the second part of the split.
            private set { this.SetValue(TextRow2Property, value); }
        }

        /// <summary>
        /// Gets the Ribbon Button's current size.
        /// </summary>
        public ButtonSize CurrentSize
        {
            get { return (ButtonSize)this.GetValue(CurrentSizeProperty); }
            // Written by SetVariant and OnButtonSizeChanged; WPF calls OnButtonCurrentSizeChanged
            // only when the new value differs from the old one.
            internal set { this.SetValue(CurrentSizeProperty, value); }
        }

        /// <summary>
        /// Property callbacks that ran before the template existed had null parts, so the text
        /// state and image are applied again right after the parts are found.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.imageElement = this.GetTemplateChild("Image") as Image;
            this.textRow1 = this.GetTemplateChild("textRow1") as TextBlock;
            this.textRow2 = this.GetTemplateChild("textRow2") as TextBlock;
            this.firstRowContainer = this.GetTemplateChild("FirstRowContainer") as FrameworkElement;

            RibbonButtonUtils.ChangeTextState(this, this.firstRowContainer);
            RibbonButtonUtils.ApplyImage(this.imageElement, this, this.IsAutoSize);
        }

        /// <summary>
        /// Storing the variant first means later Size or collapse-threshold changes are computed
        /// against it too; the refresh follows only if the resulting size differs.
        /// </summary>
        public void SetVariant(RibbonGroupVariant variant)
        {
            this.groupVariant = variant;

            this.CurrentSize = RibbonButtonUtils.GetButtonSize(this, this.groupVariant);
        }

        /// <summary>
        /// Sets the StyleManager default style key in addition to the DefaultStyleKey metadata set
        /// in the static constructor.
        /// </summary>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            StyleManager.SetDefaultStyleKey(this, typeof(RadRibbonToggleButton));
        }

        /// <summary>
        /// IsAutoSize, SmallImage and LargeImage changes all reapply the image from the button's
        /// current state, not from the event's old or new value.
        /// </summary>
        private static void OnIsAutoSizeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonToggleButton button = sender as RadRibbonToggleButton;
            RibbonButtonUtils.ApplyImage(button.imageElement, button, button.IsAutoSize);
        }

        /// <summary>
        /// ApplyText runs first, so TextRow1 and TextRow2 already hold the new split when
        /// ChangeTextState is called with the button.
        /// </summary>
        private static void OnTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonToggleButton button = (RadRibbonToggleButton)sender;

            button.ApplyText();

            RibbonButtonUtils.ChangeTextState(button, button.firstRowContainer);
        }

        private static void OnSmallImageChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonToggleButton button = sender as RadRibbonToggleButton;
            RibbonButtonUtils.ApplyImage(button.imageElement, button, button.IsAutoSize);
        }

        private static void OnLargeImageChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonToggleButton button = sender as RadRibbonToggleButton;
            RibbonButtonUtils.ApplyImage(button.imageElement, button, button.IsAutoSize);
        }

        /// <summary>
        /// Recomputes the effective size from the declared size, the thresholds and the stored
        /// variant.
        /// </summary>
        private static void OnButtonSizeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonToggleButton button = (RadRibbonToggleButton)sender;
            button.CurrentSize = RibbonButtonUtils.GetButtonSize(button, button.groupVariant);
        }

        /// <summary>
        /// The image, then the text rows, then the text state are refreshed, so the state update
        /// sees rows split for the new size.
        /// </summary>
        private static void OnButtonCurrentSizeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonToggleButton button = sender as RadRibbonToggleButton;
            if (button != null)
            {
                RibbonButtonUtils.ApplyImage(button.imageElement, button, button.IsAutoSize);

                button.ApplyText();

                RibbonButtonUtils.ChangeTextState(button, button.firstRowContainer);
            }
        }

        /// <summary>
        /// Splits Text for the current size; SplitText must assign both out arguments, so the
        /// empty-string initial values are always overwritten.
        /// </summary>
        private void ApplyText()
        {
            // Apply the text
            string row1 = string.Empty;
            string row2 = string.Empty;

            RibbonButtonUtils.SplitText(this.Text, this.CurrentSize, true, out row1, out row2);

            TextRow1 = row1;
            TextRow2 = row2;
        }
	}
}
