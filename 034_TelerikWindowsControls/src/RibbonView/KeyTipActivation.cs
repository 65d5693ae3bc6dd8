using System;
using System.Windows;

namespace Telerik.Windows.Controls.RibbonView
{
	/// <summary>
	/// This is a helper class used to provide activation of an object in the keytips engine.
	/// </summary>
	public class KeyTipActivation : FrameworkElement
	{
		/// <summary>
		/// Identifies the <see cref="Activated"/> routed event.
		/// </summary>
		public static readonly RoutedEvent ActivatedEvent = EventManager.RegisterRoutedEvent("Activated", RoutingStrategy.Bubble, typeof(EventHandler<RadRoutedEventArgs>), typeof(KeyTipActivation));
		
		/// <summary>
		/// Occurs when the keytip has been activated.
		/// </summary>
		public event EventHandler<RadRoutedEventArgs> Activated
		{
			add
			{
				this.AddHandler(ActivatedEvent, value);
			}
			remove
			{
				this.RemoveHandler(ActivatedEvent, value);
			}
		}

		/// <summary>
		/// The element passed in goes into the event args. The event bubbles, so an ancestor of
		/// this helper can handle activation for any item.
		/// </summary>
		internal void RaiseActivatedEvent(UIElement element)
		{
			this.RaiseEvent(new RadRoutedEventArgs(KeyTipActivation.ActivatedEvent, element));
		}
	}
}
