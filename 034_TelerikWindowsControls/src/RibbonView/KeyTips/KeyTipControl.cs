/*
 * Shows a key tip label and places it relative to a target element. InitializeChild takes
 * visibility, the enabled look and the label text from the target. Each measure pass computes a
 * position in VisualRoot coordinates from the target's offset, its render size, its KeyTipType and
 * the optional LineInfo rows. That position is written to the parent popup's offsets. Both the
 * Position and ParentPopup setters push the offsets, so the popup is updated whichever of the two
 * is set last.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Telerik.Windows.Controls.RibbonView;
using Telerik.Windows.Controls.RibbonView.Primitives;

namespace Telerik.Windows.Controls.RibbonView.KeyTips
{
	[ThemableAttribute]
	public class KeyTipControl: ContentControl, IThemable
	{
		/// <summary>
		/// Last computed key tip position in VisualRoot coordinates, or (0, 0) before the first
		/// measure pass.
		/// </summary>
		private Point position;
		private Popup parentPopup;

		static KeyTipControl()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(KeyTipControl), new FrameworkPropertyMetadata(typeof(KeyTipControl)));
		}

		public KeyTipControl()
		{
			this.ResetTheme();
		}
        
        internal string AccessText { get; set; }
		internal Action Activated { get; set; }
		internal KeyTipType Type { get; set; }
		internal UIElement Element { get; set; }
		internal KeyTipsLineInfo LineInfo { get; set; }
		internal UIElement VisualRoot { get; set; }

		/// <summary>
		/// ToLower without arguments lowercases using the current culture.
		/// </summary>
		internal string AccessTextLower
		{
			get
			{
				return this.AccessTextResult.ToLower();
			}
		}

		/// <summary>
		/// Assigning a popup immediately copies the current Position into its offsets.
		/// </summary>
		internal Popup ParentPopup
		{
			get
			{
				return this.parentPopup;
			}
			set
			{
				this.parentPopup = value;
				this.SetParentPopupOffsets();
			}
		}

		private Point Position
		{
			get
			{
				return this.position;
			}
			set 
			{
				this.position = value;
				this.SetParentPopupOffsets();
			}
		}

		/// <summary>
		/// Falls back in order: an explicit AccessText, then the KeyTipService access text of
		/// Element, then its alternate access text, and finally an empty string.
		/// </summary>
		private string AccessTextResult
		{
			get
			{
				if (!string.IsNullOrEmpty(this.AccessText))
				{
					return this.AccessText;
				}
				
				string accessText = KeyTipService.GetAccessText(this.Element);
				if (!string.IsNullOrEmpty(accessText))
				{
					return accessText;
				}

				string altAccessText = KeyTipService.GetAltAccessText(this.Element);
				if (!string.IsNullOrEmpty(altAccessText))
				{
					return altAccessText;
				}

				return string.Empty;
			}
		}

		public void ResetTheme()
		{
			StyleManager.SetDefaultStyleKey(this, typeof(KeyTipControl));
		}

		/// <summary>
		/// Element is read without a null check, so it must be set first. Content, enabled state
		/// and opacity (0.7 when disabled) are updated only for a visible Control; every element
		/// still sets the tip's visibility.
		/// </summary>
		internal void InitializeChild()
		{
			Control elementAsControl = this.Element as Control;

			bool isVisible = this.Element.IsVisible;

			if (elementAsControl != null)
			{
				if (isVisible)
				{
					this.Opacity = elementAsControl.IsEnabled ? 1d : 0.7d;
					this.IsEnabled  = elementAsControl.IsEnabled;
					this.Content = this.AccessTextResult;
				}
			}

			this.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
		}
		
		/// <summary>
		/// The position depends on the tip's own measured size, so it is recomputed on every
		/// measure pass.
		/// </summary>
		protected override Size MeasureOverride(Size availableSize)
        {
			Size desiredSize =  base.MeasureOverride(availableSize);

			this.CalculatePosition(desiredSize);

			return desiredSize;
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			StyleManager.SetDefaultStyleKey(this, typeof(KeyTipControl));
		}

		private Point GetImageOffset(out Image image)
		{
			image = this.Element.FindChildByType<Image>();
			
			Point imageOffset = GetOffsetFromRoot(image);

			return imageOffset;
		}

		private Point GetContentControlPosition()
		{
			ContentControl element = this.Element.FindChildByType<ContentControl>();

			Point offset = GetOffsetFromRoot(element);

			return offset;
		}

		/// <summary>
		/// Returns the element's top-left corner in VisualRoot coordinates; if the translation
		/// throws, including when element is null, the result stays at (0, 0).
		/// </summary>
		private Point GetOffsetFromRoot(UIElement element)
		{
			Point point = new Point();
			try
			{
				point = element.TranslatePoint(new Point(0, 0), this.VisualRoot);
			}
			catch
			{
			}

			return point;
		}

		/// <summary>
		/// Element 60 wide with a tip 20 wide gives a centering shift of (60 - 20) / 2 = 20. Tab
		/// and Backstage tips sit 10 above the element's bottom edge. Quick access tips sit at
		/// mid-height minus 1. Backstage items keep the element's Y and end at the left edge of its
		/// inner ContentControl.
		/// </summary>
		private void CalculatePosition(Size size)
		{
			if (this.Element != null)
			{
				Point correctedPosition = this.GetOffsetFromRoot(this.Element);
                
				switch (this.Type)
				{
					case KeyTipType.BackstageItem:
						{
							Point contentControlPosition = this.GetContentControlPosition();
							correctedPosition.X = contentControlPosition.X - size.Width;
							break;
						}

					case KeyTipType.ApplicationMenu:
						correctedPosition.X += (this.Element.RenderSize.Width - size.Width) / 2;
						correctedPosition.Y += (this.Element.RenderSize.Height - size.Height) / 2;
						break;
					case KeyTipType.QuickAccessItem:
						correctedPosition.X += (this.Element.RenderSize.Width - size.Width) / 2;
						correctedPosition.Y += (this.Element.RenderSize.Height / 2) - 1;
						break;
					case KeyTipType.TabItem:
					case KeyTipType.Backstage:
						correctedPosition.X += (this.Element.RenderSize.Width - size.Width) / 2;
						correctedPosition.Y += (this.Element.RenderSize.Height - 10);
						break;
					case KeyTipType.LargeButton:
						this.UpdateLargeButtonPosition(ref correctedPosition, size);
						break;
					case KeyTipType.SmallButton:
					case KeyTipType.MediumButton:
						this.UpdateSmallButtonPosition(ref correctedPosition, size);
						break;
					// Y comes from LineD when line info exists. X is right-aligned for a
					// GroupChrome, centered for a RadDropDownButton, and left at the element's
					// edge otherwise.
					case KeyTipType.RibbonGroup:
						if (this.LineInfo != null)
						{
							correctedPosition.Y = this.LineInfo.LineD;
						}

						GroupChrome element = this.Element as GroupChrome;
						if (element != null)
						{
							correctedPosition.X += this.Element.RenderSize.Width - size.Width;
						}
                        RadDropDownButton ribbonddb = this.Element as RadDropDownButton;
                        if (ribbonddb != null)
                        {
                            correctedPosition.X += (this.Element.RenderSize.Width - size.Width) / 2;
                        }
						break;
					case KeyTipType.Gallery:
						correctedPosition.X += (this.Element.RenderSize.Width - size.Width) / 2;
						if (this.LineInfo != null)
						{
							correctedPosition.Y = this.LineInfo.LineC;
						}
						else
						{
							correctedPosition.Y += (this.Element.RenderSize.Height - 10);
						}
						break;
					// Unknown types are positioned like large buttons.
					case KeyTipType.Unknown:
						this.UpdateLargeButtonPosition(ref correctedPosition, size);
						break;
				}

				this.Position = new Point(correctedPosition.X, correctedPosition.Y);
			}
		}

		private void SetParentPopupOffsets()
		{
			if (this.ParentPopup != null)
			{
				this.ParentPopup.HorizontalOffset = this.Position.X;
				this.ParentPopup.VerticalOffset = this.Position.Y;
			}
		}

		/// <summary>
		/// With an image, X moves to the image's center averaged with its offset; e.g. element X
		/// 100, image X 104 and width 16 gives 100 + 8 + 2 = 110. With line info, middleLine =
		/// LineB + tip height / 2: an element ending above it snaps to LineA, one starting below it
		/// snaps to LineC, and otherwise the tip goes to LineB.
		/// </summary>
		private void UpdateSmallButtonPosition(ref Point keyTipPosition, Size size)
		{
			Point imageOffset = new Point();
			Image image = null;
			imageOffset = this.GetImageOffset(out image);

			if (image != null)
			{
				keyTipPosition.X += image.ActualWidth / 2 + (imageOffset.X - keyTipPosition.X) / 2;
			}
			else
			{
				keyTipPosition.X += (this.Element.RenderSize.Width - size.Width)/2;	
			}

			if (this.LineInfo != null)
			{
				double middleLine = this.LineInfo.LineB + size.Height / 2;
				double elementHeight = this.Element.RenderSize.Height;

				if (keyTipPosition.Y + elementHeight < middleLine)
				{
					keyTipPosition.Y = this.LineInfo.LineA;
				}
				else if (keyTipPosition.Y > middleLine)
				{
					keyTipPosition.Y = this.LineInfo.LineC;
				}
				else
				{
					keyTipPosition.Y = this.LineInfo.LineB;
				}
			}
			else
			{
				if (image != null)
				{
					keyTipPosition.Y += (image.ActualHeight + imageOffset.Y - keyTipPosition.Y)/2;
				}
			}
		}

		/// <summary>
		/// With line info, the tip is centered horizontally on LineC. Otherwise it moves toward the
		/// image center, and it stays at the element's corner when no Image child is found.
		/// </summary>
		private void UpdateLargeButtonPosition(ref Point keyTipPosition, Size size)
		{
			if (LineInfo != null)
			{
				keyTipPosition.X += (this.Element.RenderSize.Width - size.Width)/2;
				keyTipPosition.Y = LineInfo.LineC;
			}
			else
			{
				Image image = null;
				Point imageOffset = this.GetImageOffset(out image);

				if (image != null)
				{
					keyTipPosition.Y += image.ActualHeight/2 + (imageOffset.Y - keyTipPosition.Y)/2;
					keyTipPosition.X += image.ActualWidth/2 + (imageOffset.X - keyTipPosition.X)/2;
				}
			}
		}
	}
}
