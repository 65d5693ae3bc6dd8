/*
 * Keeps a ribbon radio button's shown size, image and two text rows in step with its own settings
 * and with the variant of its group. Size, CollapseToSmall and CollapseToMedium each recompute
 * CurrentSize through RibbonButtonUtils.GetButtonSize, using the last variant given to SetVariant.
 * A change of CurrentSize then re-applies the image, splits Text again into TextRow1 and TextRow2,
 * and refreshes the text state. Template parts are found only in OnApplyTemplate, so callbacks
 * that run before it get null elements, and OnApplyTemplate repeats the image and text-state steps
 * once the parts exist.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Controls.RibbonView;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A radio button for the ribbon; like the other ribbon buttons, it is shown large, medium or
    /// small as its group shrinks.
    /// </summary>
    [TelerikToolboxCategory("Navigation")]
    [TemplatePart(Name = "Image", Type = typeof(Image))]
    [TemplatePart(Name = "textRow1", Type = typeof(TextBlock))]
    [TemplatePart(Name = "textRow2", Type = typeof(TextBlock))]
    [TemplatePart(Name = "FirstRowContainer", Type = typeof(FrameworkElement))]
    public class RadRibbonRadioButton : RadRadioButton, IRibbonButton, IVariantControl
    {
        /// <summary>
        /// The class writes these two rows only in ApplyText, where they receive the halves of Text
        /// split for the current size.
        /// </summary>
        public static readonly DependencyProperty TextRow1Property = DependencyProperty.Register("TextRow1", typeof(string), typeof(RadRibbonRadioButton), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty TextRow2Property = DependencyProperty.Register("TextRow2", typeof(string), typeof(RadRibbonRadioButton), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(RadRibbonRadioButton), new PropertyMetadata(string.Empty, OnTextChanged));
        public static readonly DependencyProperty SmallImageProperty = DependencyProperty.Register("SmallImage", typeof(ImageSource), typeof(RadRibbonRadioButton), new PropertyMetadata(null, OnImageChanged));
        public static readonly DependencyProperty LargeImageProperty = DependencyProperty.Register("LargeImage", typeof(ImageSource), typeof(RadRibbonRadioButton), new PropertyMetadata(null, OnImageChanged));
        /// <summary>
        /// Size and CurrentSize both default to Medium. WPF runs a change callback only when the
        /// effective value changes, so OnCurrentSizeChanged does not run until the computed size
        /// differs from Medium.
        /// </summary>
        public static readonly DependencyProperty SizeProperty = DependencyProperty.Register("Size", typeof(ButtonSize), typeof(RadRibbonRadioButton), new PropertyMetadata(ButtonSize.Medium, OnButtonSizeChanged));
        public static readonly DependencyProperty CurrentSizeProperty = DependencyProperty.Register("CurrentSize", typeof(ButtonSize), typeof(RadRibbonRadioButton), new PropertyMetadata(ButtonSize.Medium, OnCurrentSizeChanged));
        /// <summary>
        /// IsAutoSize shares OnImageChanged with the two images, because ApplyImage takes it as an
        /// argument.
        /// </summary>
        public static readonly DependencyProperty IsAutoSizeProperty = DependencyProperty.Register("IsAutoSize", typeof(bool), typeof(RadRibbonRadioButton), new PropertyMetadata(true, OnImageChanged));
        /// <summary>
        /// Both thresholds share OnButtonSizeChanged with Size, so a change to any of the three
        /// recomputes CurrentSize.
        /// </summary>
        public static readonly DependencyProperty CollapseToSmallProperty = DependencyProperty.Register("CollapseToSmall", typeof(CollapseThreshold), typeof(RadRibbonRadioButton), new PropertyMetadata(CollapseThreshold.Never, OnButtonSizeChanged));
        public static readonly DependencyProperty CollapseToMediumProperty = DependencyProperty.Register("CollapseToMedium", typeof(CollapseThreshold), typeof(RadRibbonRadioButton), new PropertyMetadata(CollapseThreshold.Never, OnButtonSizeChanged));

        private Image imageElement;
        /// <summary>
        /// Holds the variant last passed to SetVariant. Until the first call it holds Large, the
        /// enum's first value, and that is what GetButtonSize receives.
        /// </summary>
        private RibbonGroupVariant groupVariant;
        private TextBlock textRow1;
        private TextBlock textRow2;
        private FrameworkElement firstRowContainer;

        static RadRibbonRadioButton()
        {
            // Makes WPF's implicit style lookup use the style keyed by this type instead of the
            // one for RadRadioButton.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadRibbonRadioButton), new FrameworkPropertyMetadata(typeof(RadRibbonRadioButton)));
        }

        /// <summary>
        /// Both elements are null until OnApplyTemplate finds them. They also stay null if the
        /// template has no part of that name and type.
        /// </summary>
        TextBlock IRibbonButton.TextRow1Element
        {
            get { return this.textRow1; }
        }

        TextBlock IRibbonButton.TextRow2Element
        {
            get { return this.textRow2; }
        }

        public string Text
        {
            get { return (string)this.GetValue(TextProperty); }
            set { this.SetValue(TextProperty, value); }
        }

        public ImageSource SmallImage
        {
            get { return (ImageSource)this.GetValue(SmallImageProperty); }
            set { this.SetValue(SmallImageProperty, value); }
        }

        public ImageSource LargeImage
        {
            get { return (ImageSource)this.GetValue(LargeImageProperty); }
            set { this.SetValue(LargeImageProperty, value); }
        }

        public ButtonSize Size
        {
            get { return (ButtonSize)this.GetValue(SizeProperty); }
            set { this.SetValue(SizeProperty, value); }
        }

        public ButtonSize CurrentSize
        {
            get { return (ButtonSize)this.GetValue(CurrentSizeProperty); }
            internal set { this.SetValue(CurrentSizeProperty, value); }
        }

        public bool IsAutoSize
        {
            get { return (bool)this.GetValue(IsAutoSizeProperty); }
            set { this.SetValue(IsAutoSizeProperty, value); }
        }

        public CollapseThreshold CollapseToSmall
        {
            get { return (CollapseThreshold)this.GetValue(CollapseToSmallProperty); }
            set { this.SetValue(CollapseToSmallProperty, value); }
        }

        public CollapseThreshold CollapseToMedium
        {
            get { return (CollapseThreshold)this.GetValue(CollapseToMediumProperty); }
            set { this.SetValue(CollapseToMediumProperty, value); }
        }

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

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Each part is fetched with as, so a part that is missing or of another type leaves
            // its field null instead of throwing.
            this.imageElement = this.GetTemplateChild("Image") as Image;
            this.textRow1 = this.GetTemplateChild("textRow1") as TextBlock;
            this.textRow2 = this.GetTemplateChild("textRow2") as TextBlock;
            this.firstRowContainer = this.GetTemplateChild("FirstRowContainer") as FrameworkElement;
            // Text and image changes made before the template was applied had no elements to act
            // on, so they are applied here.
            RibbonButtonUtils.ChangeTextState(this, this.firstRowContainer);
            RibbonButtonUtils.ApplyImage(this.imageElement, this, this.IsAutoSize);
        }

        /// <summary>
        /// The variant is stored first because the size callbacks read the field rather than taking
        /// the variant as an argument. Assigning CurrentSize fires OnCurrentSizeChanged only when
        /// the result differs from the current value.
        /// </summary>
        public void SetVariant(RibbonGroupVariant variant)
        {
            this.groupVariant = variant;
            this.CurrentSize = RibbonButtonUtils.GetButtonSize(this, this.groupVariant);
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            StyleManager.SetDefaultStyleKey(this, typeof(RadRibbonRadioButton));
        }

        private static void OnImageChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var button = (RadRibbonRadioButton)sender;
            RibbonButtonUtils.ApplyImage(button.imageElement, button, button.IsAutoSize);
        }

        private static void OnTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var button = (RadRibbonRadioButton)sender;
            button.ApplyText();
            RibbonButtonUtils.ChangeTextState(button, button.firstRowContainer);
        }

        private static void OnButtonSizeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var button = (RadRibbonRadioButton)sender;
            // A size setting changed before the first SetVariant call is therefore judged against
            // Large.
            button.CurrentSize = RibbonButtonUtils.GetButtonSize(button, button.groupVariant);
        }

        /// <summary>
        /// Everything derived from CurrentSize is redone here: the image, the split of Text into
        /// two rows, and the text state.
        /// </summary>
        private static void OnCurrentSizeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var button = (RadRibbonRadioButton)sender;
            RibbonButtonUtils.ApplyImage(button.imageElement, button, button.IsAutoSize);
            button.ApplyText();
            RibbonButtonUtils.ChangeTextState(button, button.firstRowContainer);
        }

        private void ApplyText()
        {
            string row1;
            string row2;
            // Called both when Text changes and when CurrentSize changes, so the rows follow the
            // latest of the two.
            RibbonButtonUtils.SplitText(this.Text, this.CurrentSize, true, out row1, out row2);
            this.TextRow1 = row1;
            this.TextRow2 = row2;
        }
    }
}
