/*
 * Defines two routed UI commands, sketch and print, and binds them at class level to the
 * RadDiagram type, so every diagram handles them without per-instance setup. Sketch is enabled
 * only while the diagram has a selection, and it turns on the sketchy look for each selected
 * item's container. Print is enabled while the diagram has items and is also bound to Ctrl+P. The
 * print command's parameter, parsed as a boolean, chooses between the diagram's own Print call and
 * a modal window that hosts a RadDiagramPrintPreview. Every handler ignores a sender that is not a
 * RadDiagram.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    public static class DiagramExtensionCommands
    {
        public static RoutedUICommand SketchCommand { get; private set; }
        public static RoutedUICommand Print { get; private set; }

        /// <summary>
        /// The static constructor runs only when a static member of this class is first touched,
        /// for example SketchCommand from XAML or code, so the class bindings below do not exist
        /// until then.
        /// </summary>
        static DiagramExtensionCommands()
        {
            SketchCommand = new RoutedUICommand("Sketch the selected items", "SketchCommand", typeof(DiagramExtensionCommands));
            DiagramExtensionCommands.Print = new RoutedUICommand("Opens print dialog", "Print", typeof(DiagramExtensionCommands));

            var sketchCommandBinding = new CommandBinding(DiagramExtensionCommands.SketchCommand);
            sketchCommandBinding.Executed += OnSketchCommandExecuted;
            sketchCommandBinding.CanExecute += OnCanSketchCommandExecute;
            // A class command binding applies to every RadDiagram instance, including diagrams
            // created before this registration ran.
            CommandManager.RegisterClassCommandBinding(typeof(RadDiagram), sketchCommandBinding);

            var printCommandBinding = new CommandBinding(DiagramExtensionCommands.Print);
            printCommandBinding.Executed += OnPrintCommandExecuted;
            printCommandBinding.CanExecute += OnCanPrintCommandExecute;
            CommandManager.RegisterClassCommandBinding(typeof(RadDiagram), printCommandBinding);

            // This key binding has no CommandParameter, so Ctrl+P reaches OnPrintCommandExecuted
            // with a null parameter and opens the preview window rather than the default print
            // call.
            KeyBinding printKeyBinding = new KeyBinding(DiagramExtensionCommands.Print, new KeyGesture(Key.P, ModifierKeys.Control));
            CommandManager.RegisterClassInputBinding(typeof(RadDiagram), printKeyBinding);
        }

        private static void OnCanSketchCommandExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null)
            {
                // CanExecute keeps its default of false for senders that are not diagrams.
                e.CanExecute = diagram.SelectedItems.Any();
            }
        }

        /// <summary>
        /// Gives the containers of the selected items the sketch look.
        /// </summary>
        private static void OnSketchCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null)
            {
                // Each selected data item is mapped to its visual container, and OfType drops
                // nulls and containers that are not FrameworkElement. ToList materializes the
                // containers before any of them is changed.
                foreach (var container in diagram.SelectedItems.Select(item => ((Telerik.Windows.Diagrams.Core.IGraphInternal)diagram).GetContainerFromItem(item)).OfType<FrameworkElement>().ToList())
                {
                    SketchGeometryEffect.SetIsSketchy(container, true);
                }
            }
        }

        private static void OnCanPrintCommandExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null)
            {
                e.CanExecute = diagram.Items.Any();
            }
        }

        private static void OnPrintCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var diagram = sender as RadDiagram;
            if (diagram != null)
            {
                // For example, a parameter of true or "True" selects the default print call, while
                // a null parameter, "yes" or 1 opens the preview.
                var useDefaultPrintDialog = ShouldUseDefaultPrintDialog(e);
                if (useDefaultPrintDialog)
                {
                    diagram.Print(null);
                }
                else
                {
                    RadDiagramPrintPreview diagramPreview = null;
                    RadWindow printPreviewWindow = new RadWindow();

                    diagramPreview = new RadDiagramPrintPreview { Diagram = diagram };
                    // DoPrint raises Printed in a finally block, so the window closes after every
                    // print attempt that was not cancelled through PreviewPrint, whether it
                    // succeeded or failed.
                    diagramPreview.Printed += (s, args) => printPreviewWindow.Close();

                    printPreviewWindow.Content = diagramPreview;
                    printPreviewWindow.Padding = new Thickness(0);
                    printPreviewWindow.BorderThickness = new Thickness(0);
                    printPreviewWindow.ResizeMode = ResizeMode.NoResize;
                    printPreviewWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    printPreviewWindow.Width = 800;
                    printPreviewWindow.Height = 600;

                    // ShowDialog blocks the command handler until the window closes.
                    printPreviewWindow.ShowDialog();
                }
            }
        }

        private static bool ShouldUseDefaultPrintDialog(ExecutedRoutedEventArgs e)
        {
            bool useDefaultPrintDialog = false;
            // The parameter is parsed through ToString, so both a boolean and a string work.
            // bool.TryParse ignores case and leaves the result false for null, empty or any other
            // text.
            bool.TryParse(e.Parameter != null ? e.Parameter.ToString() : string.Empty, out useDefaultPrintDialog);
            return useDefaultPrintDialog;
        }
    }
}
