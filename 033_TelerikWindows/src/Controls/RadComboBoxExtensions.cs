using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Automation.Peers;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Provides additional attached properties useful in addition to <see cref="RadComboBox"/> control.
    /// </summary>
    public static class RadComboBoxExtensions
    {
        /// <summary>
        /// Defines the UIInteractionCommandParameter property.
        /// </summary>
        public static readonly DependencyProperty UIInteractionCommandParameterProperty =
            DependencyProperty.RegisterAttached("UIInteractionCommandParameter", typeof(object), typeof(RadComboBoxExtensions), null);
            
        /// <summary>
        /// Gets the command parameter of UI commands.
        /// </summary>
        public static object GetUIInteractionCommandParameter(DependencyObject obj)
        {
            return obj.GetValue(RadComboBoxExtensions.UIInteractionCommandParameterProperty);
        }
        
        /// <summary>
        /// Sets the command parameter of UI commands.
        /// </summary>
        public static void SetUIInteractionCommandParameter(DependencyObject obj, object value)
        {
            obj.SetValue(RadComboBoxExtensions.UIInteractionCommandParameterProperty, value);
        }
        
        /// <summary>
        /// Defines the UIInteractionCommand property.
        /// </summary>
        public static readonly DependencyProperty UIInteractionCommandProperty =
            DependencyProperty.RegisterAttached("UIInteractionCommand", typeof(ICommand), typeof(RadComboBoxExtensions),
                new PropertyMetadata(OnUIInteractionCommandChanged));

        /// <summary>
        /// Get the UI interaction command.
        /// </summary>
        public static ICommand GetUIInteractionCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(RadComboBoxExtensions.UIInteractionCommandProperty);
        }
        
        /// <summary>
        /// Sets the UI interaction command on the item.
        /// </summary>
        public static void SetUIInteractionCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(RadComboBoxExtensions.UIInteractionCommandProperty, value);
        }

        /// <summary>
        /// In real scenarios items might be generated. That's the reason why calling ExecuteCommand in SelectionChanged is bad.
        /// The UI might not have updated when SelectionChanged is raised. The items should be generated at least.
        /// This is one of the reasons we give Loaded handler event.
        /// </summary>
        private static void OnUIInteractionCommandChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ICommand cmdNew = args.NewValue as ICommand;
            ICommand cmdOld = args.OldValue as ICommand;
            // The cast throws if the property is attached to anything other than a RadComboBox.
            RadComboBox combo = (RadComboBox)obj;

            // Leaving the visual tree detaches the selection handler, and Loaded puts it back only
            // while a command is still set.
            combo.Unloaded += (s, e) =>
            {
                combo.SelectionChanged -= OnSelectionChanged;
            };

            combo.Loaded += (s, e) =>
            {
                if (RadComboBoxExtensions.GetUIInteractionCommand(combo) != null)
                {
                    // Removing before adding keeps at most one subscription even when Loaded fires
                    // more than once. Removing a handler that isn't attached does nothing.
                    combo.SelectionChanged -= OnSelectionChanged;
                    combo.SelectionChanged += OnSelectionChanged;
                }
            };

            // Only a change from no command to a command subscribes. Swapping one command for
            // another keeps the existing subscription, because the handler reads the current
            // command on each selection.
            if (cmdOld == null && cmdNew != null)
            {
                combo.SelectionChanged -= OnSelectionChanged;
                combo.SelectionChanged += OnSelectionChanged;
            }

            // Clearing the command stops selection changes from reaching the handler.
            if (cmdOld != null && cmdNew == null)
            {
                combo.SelectionChanged -= OnSelectionChanged;
            }
        }

        private static void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var combo = sender as RadComboBox;
            // Selections made by code are ignored, so only a user's pick runs the command.
            if (combo.IsUISelection)
            {
                // The command and parameter are read when the selection happens, so later changes
                // to either take effect without resubscribing.
                ExecuteCommand(RadComboBoxExtensions.GetUIInteractionCommand(combo), RadComboBoxExtensions.GetUIInteractionCommandParameter(combo));
            }
        }

        private static void ExecuteCommand(ICommand command, object commandParameter)
        {
            // A null command, or one whose CanExecute returns false, is skipped silently.
            if (command != null && command.CanExecute(commandParameter))
            {
                command.Execute(commandParameter);
            }
        }
    }
}
