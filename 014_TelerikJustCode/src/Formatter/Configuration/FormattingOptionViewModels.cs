/*
 * View models for formatter options shown in the configuration dialog: a plain black label node,
 * and three enum options for CSS declarations, XML elements and XML attributes. Each enum model
 * exposes Value under its own property name, marks itself selected through ClickedCommand, builds
 * Preview from the option's selected preview text and the injected formatter, and cycles its three
 * values in ToggleValue. Only the CSS model re-raises Preview when its value changes.
 */
using System;
using System.Windows;
using Telerik.JustCode.CodeStyleSettings.General;
using Telerik.JustCode.ComponentModel;
using Telerik.JustCode.Settings.Options;
using Telerik.JustCode.UserInterface.Configuration;

#pragma warning disable 1591

namespace Telerik.JustCode.Formatter.Configuration
{
	/// <summary>
	/// Node that shows static text in the settings tree; Foreground starts black and can be
	/// reassigned by callers.
	/// </summary>
	public class StaticLabelViewModel : NodeViewModel
	{
		public System.Windows.Media.Brush Foreground { get; set; }
		
		public StaticLabelViewModel()
		{
			Foreground = System.Windows.Media.Brushes.Black;
		}
	}

	public class CssRulesetDeclarationFormattingOptionViewModel : CodeStyleOptionViewModel<Telerik.JustCode.CodeStyleSettings.Css.CssRulesetDeclarationFormatting>
	{
		/// <summary>
		/// Alias of Value under a property name bindings can use; reads go straight to Value, so
		/// both names always hold the same setting.
		/// </summary>
		public Telerik.JustCode.CodeStyleSettings.Css.CssRulesetDeclarationFormatting DeclarationFormatting
		{
			get
			{
				return Value;
			}
			set
			{
				// Assigning the current value does nothing, and raises no notification. A
				// different value is written to Value, and then a change is raised for this alias
				// name so bindings on it also refresh.
				if(Value != value)
				{
					Value = value;
					OnPropertyChanged("DeclarationFormatting");
				}
			}
		}
		
		public DelegateCommand ClickedCommand { get; set; }

		public CssRulesetDeclarationFormattingOptionViewModel(
			CodeStyleOptionUIMetadata formatterOption,
			StringBasedSettingsOption<Telerik.JustCode.CodeStyleSettings.Css.CssRulesetDeclarationFormatting> option,
			Func<string, string> formatPreviewText,
			IConfigurationDialog configurationDialog)
			: base(formatterOption, option, formatPreviewText,configurationDialog)
		{
			ClickedCommand = new DelegateCommand(() => { this.IsSelected = true; });
			DeclarationFormatting = Value;
		}

		/// <summary>
		/// Computed on every read from the option's SelectedPreview and formatPreviewText, so it
		/// reflects the current settings only when views are told to read it again.
		/// </summary>
		public string Preview
		{
			get
			{
				return this.formatPreviewText.Invoke(this.codeStyleOption.SelectedPreview);
			}
		}

		/// <summary>
		/// Goes through the alias setter, so each step also raises DeclarationFormatting. Example:
		/// OneLine becomes OneLinePerDeclaration, then OneLinePerProperty, then OneLine again. A
		/// value not listed stays unchanged.
		/// </summary>
		public override void ToggleValue()
		{
			switch (DeclarationFormatting)
			{
				case Telerik.JustCode.CodeStyleSettings.Css.CssRulesetDeclarationFormatting.OneLine:
					this.DeclarationFormatting = Telerik.JustCode.CodeStyleSettings.Css.CssRulesetDeclarationFormatting.OneLinePerDeclaration;
					break;
				case Telerik.JustCode.CodeStyleSettings.Css.CssRulesetDeclarationFormatting.OneLinePerDeclaration:
					this.DeclarationFormatting = Telerik.JustCode.CodeStyleSettings.Css.CssRulesetDeclarationFormatting.OneLinePerProperty;
					break;
				case Telerik.JustCode.CodeStyleSettings.Css.CssRulesetDeclarationFormatting.OneLinePerProperty:
					this.DeclarationFormatting = Telerik.JustCode.CodeStyleSettings.Css.CssRulesetDeclarationFormatting.OneLine;
					break;
			}
		}

		protected override void OnValueChanged()
		{
			base.OnValueChanged();
			// Tells views bound to Preview to re-read it after any value change, whether it came
			// from the alias setter, from ToggleValue or from the base class.
			this.OnPropertyChanged("Preview");
		}
	}
	
	/// <summary>
	/// Same pattern as the CSS model, for XML element layout. It has no OnValueChanged override, so
	/// this class raises no Preview notification when the value changes.
	/// </summary>
	public class XmlElementsFormattingOptionViewModel : CodeStyleOptionViewModel<Telerik.JustCode.CodeStyleSettings.Common.XmlElementFormatting>
	{
		public Telerik.JustCode.CodeStyleSettings.Common.XmlElementFormatting ElementFormatting
		{
			get
			{
				return Value;
			}
			set
			{
				if(Value != value)
				{
					Value = value;
					OnPropertyChanged("ElementFormatting");
				}
			}
		}
		
		public DelegateCommand ClickedCommand { get; set; }

		public XmlElementsFormattingOptionViewModel(
			CodeStyleOptionUIMetadata formatterOption,
			StringBasedSettingsOption<Telerik.JustCode.CodeStyleSettings.Common.XmlElementFormatting> option,
			Func<string, string> formatPreviewText,
			IConfigurationDialog configurationDialog)
			: base(formatterOption, option, formatPreviewText,configurationDialog)
		{
			ClickedCommand = new DelegateCommand(() => { this.IsSelected = true; });
			ElementFormatting = Value;
		}

		public string Preview
		{
			get
			{
				return this.formatPreviewText.Invoke(this.codeStyleOption.SelectedPreview);
			}
		}

		/// <summary>
		/// Cycles OneLine, then MultipleLines, then MemberAware, then back to OneLine. Each step
		/// raises ElementFormatting through the alias setter.
		/// </summary>
		public override void ToggleValue()
		{
			switch (ElementFormatting)
			{
				case Telerik.JustCode.CodeStyleSettings.Common.XmlElementFormatting.OneLine:
					this.ElementFormatting = Telerik.JustCode.CodeStyleSettings.Common.XmlElementFormatting.MultipleLines;
					break;
				case Telerik.JustCode.CodeStyleSettings.Common.XmlElementFormatting.MultipleLines:
					this.ElementFormatting = Telerik.JustCode.CodeStyleSettings.Common.XmlElementFormatting.MemberAware;
					break;
				case Telerik.JustCode.CodeStyleSettings.Common.XmlElementFormatting.MemberAware:
					this.ElementFormatting = Telerik.JustCode.CodeStyleSettings.Common.XmlElementFormatting.OneLine;
					break;
			}
		}
	}
	
	/// <summary>
	/// XML attribute counterpart of the element model, with the same alias, command and Preview,
	/// and likewise no Preview notification on value change.
	/// </summary>
	public class XmlAttributesFormattingOptionViewModel : CodeStyleOptionViewModel<Telerik.JustCode.CodeStyleSettings.Common.XmlAttributeFormatting>
	{
		public Telerik.JustCode.CodeStyleSettings.Common.XmlAttributeFormatting AttributeFormatting
		{
			get
			{
				return Value;
			}
			set
			{
				if(Value != value)
				{
					Value = value;
					OnPropertyChanged("AttributeFormatting");
				}
			}
		}
		
		public DelegateCommand ClickedCommand { get; set; }

		public XmlAttributesFormattingOptionViewModel(
			CodeStyleOptionUIMetadata formatterOption,
			StringBasedSettingsOption<Telerik.JustCode.CodeStyleSettings.Common.XmlAttributeFormatting> option,
			Func<string, string> formatPreviewText,
			IConfigurationDialog configurationDialog)
			: base(formatterOption, option, formatPreviewText,configurationDialog)
		{
			ClickedCommand = new DelegateCommand(() => { this.IsSelected = true; });
			AttributeFormatting = Value;
		}

		public string Preview
		{
			get
			{
				return this.formatPreviewText.Invoke(this.codeStyleOption.SelectedPreview);
			}
		}

		/// <summary>
		/// The cycle starts from MultipleLines: MultipleLines becomes MemberAware, then OneLine,
		/// then MultipleLines again. Values not listed are left as they are.
		/// </summary>
		public override void ToggleValue()
		{
			switch (AttributeFormatting)
			{
				case Telerik.JustCode.CodeStyleSettings.Common.XmlAttributeFormatting.MultipleLines:
					this.AttributeFormatting = Telerik.JustCode.CodeStyleSettings.Common.XmlAttributeFormatting.MemberAware;
					break;
				case Telerik.JustCode.CodeStyleSettings.Common.XmlAttributeFormatting.MemberAware:
					this.AttributeFormatting = Telerik.JustCode.CodeStyleSettings.Common.XmlAttributeFormatting.OneLine;
					break;
				case Telerik.JustCode.CodeStyleSettings.Common.XmlAttributeFormatting.OneLine:
					this.AttributeFormatting = Telerik.JustCode.CodeStyleSettings.Common.XmlAttributeFormatting.MultipleLines;
					break;
			}
		}
	}
}
