using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Telerik.Windows.Automation.Peers
{
	/// <summary>
	/// Represents a peer class for RadBusyIndicator.
	/// </summary>
	public class RadBusyIndicatorAutomationPeer : FrameworkElementAutomationPeer, IRangeValueProvider, IToggleProvider
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RadBusyIndicatorAutomationPeer"/> class.
		/// </summary>
		/// <param name="owner">The owner.</param>
		public RadBusyIndicatorAutomationPeer(RadBusyIndicator owner)
			: base(owner)
		{
		}

		/// <summary>
		/// Every pattern member goes through this property, so a peer whose owner is not a
		/// RadBusyIndicator fails with InvalidOperationException on first use instead of a null
		/// reference.
		/// </summary>
		private RadBusyIndicator BusyIndicator
		{
			get
			{
				var busyIndicator = this.Owner as RadBusyIndicator;
				if (busyIndicator == null)
				{
					throw new System.InvalidOperationException("The Owner have to be a RadBusyIndicator or a Descendant");
				}
				return busyIndicator;
			}
		}

		/// <summary>
		/// Returns a pattern interface that is implemented by this object.
		/// </summary>
		/// <param name="patternInterface">Pattern interface.</param>
		/// <returns>The object that implements the pattern interface.</returns>
		public override object GetPattern(PatternInterface patternInterface)
		{
			// One instance serves both patterns: RangeValue exposes ProgressValue and Toggle
			// exposes IsBusy. Any other pattern falls back to the base peer.
			if (patternInterface == PatternInterface.RangeValue || patternInterface == PatternInterface.Toggle)
			{
				return this;
			}
			return base.GetPattern(patternInterface);
		}

		/// <summary>
		/// Gets the text label of the <see cref="T:System.Windows.UIElement"/> that corresponds to this <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/>. Called by <see cref="M:System.Windows.Automation.Peers.AutomationPeer.GetName"/>.
		/// </summary>
		/// <returns>
		/// The text label.
		/// </returns>
		protected override string GetNameCore()
		{
			// A null BusyContent yields an empty name. Otherwise the name is the content's
			// ToString, which is the type name for content that does not override it.
			if (this.BusyIndicator.BusyContent == null)
			{
				return string.Empty;
			}
			return this.BusyIndicator.BusyContent.ToString();
		}

		/// <summary>
		/// Gets the localized name of the <see cref="T:System.Windows.Controls.Control"/> that is associated with this <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/>. This method is called by <see cref="M:System.Windows.Automation.Peers.AutomationPeer.GetLocalizedControlType"/>.
		/// </summary>
		/// <returns>
		/// The localized control type.
		/// </returns>
		protected override string GetLocalizedControlTypeCore()
		{
			return "rad busy indicator";
		}

		/// <summary>
		/// Gets the type in Automation of the <see cref="T:System.Windows.Controls.Control"/> that is associated with this <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/>. Called by <see cref="M:System.Windows.Automation.Peers.AutomationPeer.GetAutomationControlType"/>.
		/// </summary>
		/// <returns>
		/// An <see cref="T:System.Windows.Automation.Peers.AutomationControlType"/> enumeration value.
		/// </returns>
		protected override AutomationControlType GetAutomationControlTypeCore()
		{
			// Reported as a progress bar, so clients read the state through the RangeValue
			// pattern.
			return AutomationControlType.ProgressBar;
		}

		/// <summary>
		/// Gets the class name for this <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/>.
		/// </summary>
		/// <returns>
		/// A string that contains the class name.
		/// </returns>
		protected override string GetClassNameCore()
		{
			// Uses the runtime type, so a subclass reports its own type name here.
			return this.Owner.GetType().Name;
		}

		/// <summary>
		/// Gets a value that indicates whether the range is read-only.
		/// </summary>
		/// <returns>true if the value is read-only; otherwise, false.</returns>
		public bool IsReadOnly
		{
			get
			{
				// Always true, so clients are told the range is not to be edited through
				// automation.
				return true;
			}
		}

		/// <summary>
		/// Toggles the state
		/// </summary>
		public void Toggle()
		{
			// Flips IsBusy, so ToggleState alternates between On and Off and never reports
			// Indeterminate.
			this.BusyIndicator.IsBusy = !this.BusyIndicator.IsBusy;
		}

		/// <summary>
		/// Gets the state of the Toggle.
		/// </summary>
		/// <returns>The toggle state.</returns>
		public ToggleState ToggleState
		{
			get
			{
				return this.BusyIndicator.IsBusy ? ToggleState.On : ToggleState.Off;
			}
		}

		/// <summary>
		/// Value which LargeChange equals
		/// </summary>
		public double LargeChange
		{
			get
			{
				// NaN reports that this range has no step size.
				return double.NaN;
			}
		}

		/// <summary>
		/// Value which SmallChange equals
		/// </summary>
		public double SmallChange
		{
			get { return double.NaN; }
		}

		/// <summary>
		/// Sets the value of a control.
		/// </summary>
		/// <param name="value">The value to set.</param>
		public void SetValue(double value)
		{
			// The value is assigned as given, with no clamping to Minimum or Maximum.
			this.BusyIndicator.ProgressValue = value;
		}

		/// <summary>
		/// Gets the maximum value of the range.
		/// </summary>
		/// <returns>The maximum value of the range.</returns>
		public double Maximum
		{
			get
			{
				// The range is fixed at 0 to 100 and ProgressValue passes through unscaled. For
				// example, a ProgressValue of 42 reads as 42 out of 100.
				return 100;
			}
		}

		/// <summary>
		/// Gets the minimum value of the range.
		/// </summary>
		/// <returns>The minimum value of the range.</returns>
		public double Minimum
		{
			get { return 0; }
		}

		/// <summary>
		/// Gets the value of the control.
		/// </summary>
		/// <returns>The value of the control.</returns>
		public double Value
		{
			get { return this.BusyIndicator.ProgressValue; }
		}

		/// <summary>
		/// Lets the owner tell automation clients that ProgressValue changed. Both values are
		/// forwarded exactly as given.
		/// </summary>
		internal void RaiseValuePropertyChangedEvent(double oldValue, double newValue)
		{
			this.RaisePropertyChangedEvent(RangeValuePatternIdentifiers.ValueProperty, oldValue, newValue);
		}
	}
}
