/*
 * Static helpers that lay out a ribbon button's caption and image for its size. GetButtonSize
 * reduces the declared size by the parent group's variant and the button's collapse thresholds.
 * SplitText cleans the caption with RemoveSpaces and, for large split captions, breaks it at a
 * space near the middle found by GetSplitPosition. ApplyImage picks the image and its pixel size,
 * and ChangeTextState moves the two text rows within the button's Grid to match the size. Both of
 * these read CurrentSize, so they reflect whatever size the button holds when they are called.
 */
namespace Telerik.Windows.Controls.RibbonView
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using Telerik.Windows.Controls;

    internal class RibbonButtonUtils
    { 
        /// <summary>
        /// Small buttons get two empty rows; medium buttons and unsplit large ones get the whole
        /// cleaned caption in the first row; split large ones get two parts.
        /// </summary>
        internal static void SplitText(string text, ButtonSize buttonSize, bool isTextSplit, out string textRow1, out string textRow2)
        {
            textRow1 = string.Empty;
            textRow2 = string.Empty;
            //Remove CRLF-s
            string clearedText = RibbonButtonUtils.RemoveSpaces(text);
            // When the button size is large and the caption is too long we should split the caption to two parts - and put the second part in the second text row  
            if (buttonSize == ButtonSize.Large)
            {
                if (isTextSplit) // When the caption text is too long, show it in the two text rows
                {
                    // For "Paste Special Text" the split index is 5, giving "Paste" and "Special
                    // Text". A caption with no space yields -1 and an empty one yields 0; both
                    // leave the whole text in the first row.
                    int splitPosition = RibbonButtonUtils.GetSplitPosition(clearedText);

                    if (splitPosition > 0)
                    {
                        textRow1 = clearedText.Substring(0, splitPosition).Trim();
                        // Starting one past the split index drops the space itself.
                        textRow2 = clearedText.Substring(splitPosition + 1).Trim();
                    }
                    else
                    {
                        textRow1 = clearedText;
                    }
                    return;
                }
            }

            // When the caption is not split and the button is not small put the whole text in the first text row   
            if (buttonSize != ButtonSize.Small)
            {
                textRow1 = clearedText;
            }
        }

        /// <summary>
        /// A null button counts as Small, and a Small button never grows. For larger buttons the
        /// CollapseToSmall checks run before CollapseToMedium, so when both thresholds are reached
        /// Small wins. Example: a Large button whose CollapseToSmall is at neither threshold and
        /// whose CollapseToMedium is WhenGroupIsMedium becomes Medium in a Small group. Any group
        /// variant other than Small or Medium leaves the declared size unchanged.
        /// </summary>
        internal static ButtonSize GetButtonSize(IRibbonButton button, RibbonGroupVariant groupVariant)
        {
            if (button == null)
            {
                return ButtonSize.Small;
            }

            ButtonSize newSize = button.Size;
            if (button.Size != ButtonSize.Small)
            {
                // When group == Small and milestone == SmallGroup => button = Small
                if (button.CollapseToSmall == CollapseThreshold.WhenGroupIsSmall 
                    && groupVariant == RibbonGroupVariant.Small)
                {
                    newSize = ButtonSize.Small;
                }
                else if (button.CollapseToSmall == CollapseThreshold.WhenGroupIsMedium
                    && (groupVariant == RibbonGroupVariant.Medium || groupVariant == RibbonGroupVariant.Small))
                {
                    // When group == Small || group == Medium and milestone == MediumGroup => button = Small
                    newSize = ButtonSize.Small;
                }
                else if (button.CollapseToMedium == CollapseThreshold.WhenGroupIsSmall && groupVariant == RibbonGroupVariant.Small)
                {
                    // When group == Small and milestone == SmallGroup => button = Medium
                    newSize = ButtonSize.Medium;
                }
                else if (button.CollapseToMedium == CollapseThreshold.WhenGroupIsMedium
                    && (groupVariant == RibbonGroupVariant.Medium || groupVariant == RibbonGroupVariant.Small))
                {
                    // When group == Small || group == Medium and milestone == MediumGroup => button = Medium
                    newSize = ButtonSize.Medium;
                }
            }

            return newSize;
        }

        /// <summary>
        /// Null or empty input yields string.Empty. Environment.NewLine is replaced first so a full
        /// line break becomes one space, then lone carriage returns and line feeds. The
        /// double-space replacement is a single pass, so four spaces become two.
        /// </summary>
        internal static string RemoveSpaces(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                text = text.Replace(Environment.NewLine, " ");
                text = text.Replace('\r', ' ');
                text = text.Replace('\n', ' ');
                text = text.Replace("  ", " ");
                return text.Trim();
            }

            return string.Empty;
        }

        /// <summary>
        /// Large buttons prefer LargeImage at 32 pixels and fall back to SmallImage; every other
        /// size prefers SmallImage at 16 pixels. With isAutoSize false the size is NaN, which WPF
        /// treats as automatic sizing. The image is collapsed when neither source is set.
        /// </summary>
        internal static void ApplyImage(System.Windows.Controls.Image imageElement, FrameworkElement button, bool isAutoSize)
        {
            IRibbonButton actualButton = button as IRibbonButton;
            if (imageElement != null && actualButton != null)
            {
                double size = double.NaN;
                ImageSource source = null;

                if (actualButton.CurrentSize == ButtonSize.Large)
                {
                    source = actualButton.LargeImage != null ? actualButton.LargeImage : actualButton.SmallImage;
                    size = isAutoSize ? 32 : double.NaN;
                }
                else
                {
                    source = actualButton.SmallImage != null ? actualButton.SmallImage : actualButton.LargeImage;
                    size = isAutoSize ? 16 : double.NaN;
                }
                imageElement.Width = size;
                imageElement.Height = size;
                imageElement.Source = source;
                imageElement.Visibility = imageElement.Source != null ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Runs only when both text row elements exist. When the second argument is a StackPanel,
        /// it is positioned in place of the first text row; otherwise the first text row is moved
        /// itself. Small collapses the rows and the panel. Medium places the text in row 0, columns
        /// 1 and 2, laid out horizontally. Large stacks it in column 0, rows 1 and 2.
        /// </summary>
        internal static void ChangeTextState(FrameworkElement button, FrameworkElement frameworkElement)
        {
            IRibbonButton ribbonButton = button as IRibbonButton;
            System.Windows.Controls.StackPanel stackPanel = frameworkElement as System.Windows.Controls.StackPanel;

            if (ribbonButton != null && ribbonButton.TextRow1Element != null && ribbonButton.TextRow2Element != null)
            {
                if (ribbonButton.CurrentSize == ButtonSize.Small)
                {
                    ribbonButton.TextRow1Element.Visibility = Visibility.Collapsed;
                    ribbonButton.TextRow2Element.Visibility = Visibility.Collapsed;
                    if (stackPanel != null)
                    {
                        stackPanel.Visibility = Visibility.Collapsed;
                    }
                }
                else if (ribbonButton.CurrentSize == ButtonSize.Medium )
                {
                    if (stackPanel != null)
                    {
                        stackPanel.SetValue(System.Windows.Controls.Grid.RowProperty, 0);
                        stackPanel.SetValue(System.Windows.Controls.Grid.ColumnProperty, 1);
                        stackPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        stackPanel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        ribbonButton.TextRow1Element.SetValue(System.Windows.Controls.Grid.RowProperty, 0);
                        ribbonButton.TextRow1Element.SetValue(System.Windows.Controls.Grid.ColumnProperty, 1);
                    }

                    ribbonButton.TextRow2Element.SetValue(System.Windows.Controls.Grid.RowProperty, 0);
                    ribbonButton.TextRow2Element.SetValue(System.Windows.Controls.Grid.ColumnProperty, 2);

                    ribbonButton.TextRow1Element.VerticalAlignment = VerticalAlignment.Center;
                    ribbonButton.TextRow1Element.Margin = new Thickness(4, 0, 1, 0);
                    ribbonButton.TextRow1Element.TextAlignment = TextAlignment.Left;
                    ribbonButton.TextRow1Element.Visibility = Visibility.Visible;
                    ribbonButton.TextRow2Element.Visibility = Visibility.Visible;
                }
                else
                {
                    if (stackPanel != null)
                    {
                        stackPanel.SetValue(System.Windows.Controls.Grid.RowProperty, 1);
                        stackPanel.SetValue(System.Windows.Controls.Grid.ColumnProperty, 0);
                        stackPanel.Orientation = System.Windows.Controls.Orientation.Vertical;
                        stackPanel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        ribbonButton.TextRow1Element.SetValue(System.Windows.Controls.Grid.RowProperty, 1);
                        ribbonButton.TextRow1Element.SetValue(System.Windows.Controls.Grid.ColumnProperty, 0);
                    }

                    ribbonButton.TextRow2Element.SetValue(System.Windows.Controls.Grid.RowProperty, 2);
                    ribbonButton.TextRow2Element.SetValue(System.Windows.Controls.Grid.ColumnProperty, 0);

                    ribbonButton.TextRow1Element.Margin = new Thickness(0);
                    ribbonButton.TextRow1Element.VerticalAlignment = VerticalAlignment.Stretch;
                    ribbonButton.TextRow1Element.TextAlignment = TextAlignment.Center;
                    ribbonButton.TextRow2Element.Visibility = Visibility.Visible;

                    ribbonButton.TextRow1Element.Visibility = Visibility.Visible;
                }

    
                // Checked after the size branches so an empty caption hides both rows even where a
                // branch just made them visible; the StackPanel keeps the visibility set above.
                if (string.IsNullOrEmpty(ribbonButton.Text))
                {
                    ribbonButton.TextRow1Element.Visibility = Visibility.Collapsed;
                    ribbonButton.TextRow2Element.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Starts from the midpoint index and finds the last space at or before it (rightIndex) and
        /// the first space at or after it (leftIndex).
        /// </summary>
        private static int GetSplitPosition(string clearedText)
        {
            int index = clearedText.Length / 2;
            if (index > 0)
            {
                int rightIndex = clearedText.LastIndexOf(' ', index);
                int leftIndex = clearedText.IndexOf(' ', index);
                if (rightIndex != -1 && leftIndex != -1)
                {
                    int deltaIndex = 2;
                    // Because rightIndex is at or before the midpoint and leftIndex at or after
                    // it, leftIndex is below rightIndex plus 2 only when both are the same space
                    // at the midpoint; otherwise the earlier space is used.
                    index = leftIndex < rightIndex + deltaIndex ? leftIndex : rightIndex;
                }
                else
                {
                    // With a space on only one side, that space is used; with none, the result is
                    // -1.
                    index = rightIndex != -1 ? rightIndex : leftIndex;
                }
            }
            return index;
        }
    }
}
