/*
 * View model for the label indent code style option. Clicking it marks the option as selected.
 * Preview runs the option's selected preview text through the injected formatting function.
 * ToggleValue steps the value through three indent choices, and each value change raises a Preview
 * change notification so that bound views fetch freshly formatted text.
 */
using System;
using Telerik.JustCode.ComponentModel;
using System.Windows;
using System.Xml.Serialization;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.Settings.Options;
using Telerik.JustCode.UserInterface.Configuration;
using Telerik.JustCode.Formatter.Configuration;
using Telerik.JustCode.CodeStyleSettings.Roslyn.CSharp;

#pragma warning disable 1591

namespace Telerik.JustCode.CodeSytleSettingsUI
{
	public class LabelIndentFormatterOptionViewModel : CodeStyleOptionViewModel<LabelIndentOption>
	{
		public DelegateCommand ClickedCommand { get; set; }

		public LabelIndentFormatterOptionViewModel(
			CodeStyleOptionUIMetadata formatterOption,
			StringBasedSettingsOption<LabelIndentOption> option, 
			Func<string, string> formatPreviewText,
			IConfigurationDialog configurationDialog)
			: base(formatterOption, option, formatPreviewText,configurationDialog)
		{
			ClickedCommand = new DelegateCommand(() => { this.IsSelected = true; });
		}

		public string Preview
		{
			get
			{
				return this.formatPreviewText.Invoke(this.codeStyleOption.SelectedPreview);
			}
		}

		/// <summary>
		/// Cycles Stick, then SlightlyLess, then Middle, then back to Stick. Any other value falls
		/// through the switch and stays unchanged.
		/// </summary>
		public override void ToggleValue()
		{
			switch (this.Value)
			{
				case LabelIndentOption.Stick :
					this.Value = LabelIndentOption.SlightlyLess;
					break;
				case LabelIndentOption.SlightlyLess :
					this.Value = LabelIndentOption.Middle;
					break;
                case LabelIndentOption.Middle:
                    this.Value = LabelIndentOption.Stick;
                    break;
			}
		}

		protected override void OnValueChanged()
		{
			base.OnValueChanged();
			// Preview is computed on each read rather than stored, so views only refresh it when
			// this notification is raised.
			this.OnPropertyChanged("Preview");
		}
	}
}
