using System.Windows.Input;

namespace Telerik.Windows.Controls
{
	/// <summary>
	/// This class contains a number of commands used with RadRibbonView.
	/// </summary>
	public static class RibbonCommands
	{
		/// <summary>
		/// Both commands are single static instances, so bindings and handlers anywhere in the app
		/// match on the same object. The second constructor argument is the command name used for
		/// lookup.
		/// </summary>
		private static readonly RoutedUICommand minimizeRibbonCommand = new RoutedUICommand("Minimize Ribbon", "MinimizeRibbonCommand", typeof(RibbonCommands));
		/// <summary>
		/// The display text is kept exactly as written, because it is the command's user-visible
		/// text.
		/// </summary>
		private static readonly RoutedUICommand toggleQATPositionCommand = new RoutedUICommand("Postion Quick Access Toolbar", "ToggleQATPositionCommand", typeof(RibbonCommands));

		/// <summary>
		/// Gets a value that indicates the command used to minimize the RadRibbonView.
		/// </summary>
		public static RoutedUICommand MinimizeRibbonCommand
		{
			get
			{
				return minimizeRibbonCommand;
			}
		}

		/// <summary>
		/// Gets a value that indicates the command used to toggle the position of the QuickAccessToolbar.
		/// </summary>
		public static RoutedUICommand ToggleQATPositionCommand
		{
			get
			{
				return toggleQATPositionCommand;
			}
		}
	}
}
