using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// The controls' licence check. No licence is shipped or made with this build, so every
    /// control takes the unlicensed path: it goes on working and a warning is traced once per type.
    /// </summary>
    public static class TelerikLicense
    {
        private static readonly HashSet<Type> Warned = new HashSet<Type>();

        public static void Verify(object control)
        {
            if (control == null)
            {
                return;
            }

            Type type = control.GetType();
            if (FindLicense(type) != null)
            {
                return;
            }

            lock (Warned)
            {
                if (!Warned.Add(type))
                {
                    return;
                }
            }

            Trace.TraceWarning("{0} is used without a licence.", type.FullName);
        }

        /// <summary>
        /// Looks for the licence of a control type. None is installed with this build.
        /// </summary>
        private static object FindLicense(Type type)
        {
            return null;
        }
    }

    /// <summary>
    /// Gives the controls' texts from the Strings resources; an unknown key gives the key.
    /// </summary>
    public static class LocalizationManager
    {
        private const string ResourceName = "Telerik.Windows.Controls.Strings.resources";

        private static readonly Lazy<ResourceSet> Strings = new Lazy<ResourceSet>(() =>
        {
            var stream = typeof(LocalizationManager).Assembly.GetManifestResourceStream(ResourceName);
            return stream != null ? new ResourceSet(stream) : null;
        });

        public static string GetString(string key)
        {
            if (string.IsNullOrEmpty(key) || Strings.Value == null)
            {
                return key;
            }

            return Strings.Value.GetString(key) ?? key;
        }
    }

    /// <summary>
    /// Plays a control's named storyboards, unless animations are off.
    /// </summary>
    public static class AnimationManager
    {
        public static readonly DependencyProperty IsAnimationEnabledProperty =
            DependencyProperty.RegisterAttached("IsAnimationEnabled", typeof(bool), typeof(AnimationManager), new PropertyMetadata(true));

        static AnimationManager()
        {
            IsGlobalAnimationEnabled = true;
        }

        public static bool IsGlobalAnimationEnabled { get; set; }

        public static bool GetIsAnimationEnabled(DependencyObject obj) { return (bool)obj.GetValue(IsAnimationEnabledProperty); }

        public static void SetIsAnimationEnabled(DependencyObject obj, bool value) { obj.SetValue(IsAnimationEnabledProperty, value); }

        /// <summary>
        /// Begins the target's Storyboard resource of the given name and calls
        /// <paramref name="completeCallback"/> when it ends; with animations off or no such
        /// storyboard, calls it at once. Returns whether a storyboard was begun.
        /// </summary>
        public static bool Play(FrameworkElement target, string animationName, Action completeCallback = null, params object[] args)
        {
            Storyboard storyboard = null;
            if (target != null && IsGlobalAnimationEnabled && GetIsAnimationEnabled(target))
            {
                var found = target.TryFindResource(animationName) as Storyboard;
                storyboard = found != null ? found.Clone() : null;
            }

            if (storyboard == null)
            {
                if (completeCallback != null)
                {
                    completeCallback();
                }

                return false;
            }

            if (completeCallback != null)
            {
                storyboard.Completed += (s, e) => completeCallback();
            }

            storyboard.Begin(target, true);
            return true;
        }
    }

    /// <summary>
    /// Keyboard focus queries.
    /// </summary>
    public static class FocusManagerHelper
    {
        public static bool IsKeyboardFocusWithin(DependencyObject element)
        {
            var input = element as UIElement;
            return input != null && input.IsKeyboardFocusWithin;
        }

        public static bool IsKeyboardFocused(DependencyObject element)
        {
            var input = element as UIElement;
            return input != null && input.IsKeyboardFocused;
        }

        /// <summary>
        /// Gets the focused element of the element's focus scope, else the keyboard's.
        /// </summary>
        public static object GetFocusedElement(DependencyObject element)
        {
            if (element != null)
            {
                DependencyObject scope = FocusManager.GetFocusScope(element);
                if (scope != null)
                {
                    IInputElement focused = FocusManager.GetFocusedElement(scope);
                    if (focused != null)
                    {
                        return focused;
                    }
                }
            }

            return Keyboard.FocusedElement;
        }
    }

    /// <summary>
    /// Facts about the running application.
    /// </summary>
    public static class ApplicationHelper
    {
        /// <summary>
        /// Gets whether Windows is 8 (6.2) or later.
        /// </summary>
        public static bool IsWindows8
        {
            get
            {
                OperatingSystem os = Environment.OSVersion;
                return os.Platform == PlatformID.Win32NT && os.Version >= new Version(6, 2);
            }
        }

        /// <summary>
        /// Gets the application's main window.
        /// </summary>
        public static UIElement RootVisual
        {
            get { return Application.Current != null ? Application.Current.MainWindow : null; }
        }
    }

    /// <summary>
    /// Modifier-key queries.
    /// </summary>
    public static class KeyboardModifiers
    {
        /// <summary>
        /// Gets whether the shortcut key (Ctrl) is held.
        /// </summary>
        public static bool IsShortcutKeyDown
        {
            get { return (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control; }
        }
    }

    /// <summary>
    /// Work-arounds for look problems.
    /// </summary>
    public static class HACKS
    {
        /// <summary>
        /// Makes the drop-down popup of the button transparent, so only its content is seen.
        /// </summary>
        public static void ForceTransparentPopupBackgroundOnDropDownButton(RadDropDownButton button)
        {
            if (button == null)
            {
                return;
            }

            Popup popup = button.DropDownPopup;
            if (popup != null)
            {
                popup.AllowsTransparency = true;
                var child = popup.Child as Control;
                if (child != null)
                {
                    child.Background = Brushes.Transparent;
                }

                var border = popup.Child as Border;
                if (border != null)
                {
                    border.Background = Brushes.Transparent;
                }
            }
        }
    }

    /// <summary>
    /// Color parsing and formatting.
    /// </summary>
    public static class ColorUtilities
    {
        /// <summary>
        /// Parses a color: "#AARRGGBB", "#RRGGBB", "#RGB" or a color name.
        /// </summary>
        public static Color Parse(string value)
        {
            return (Color)ColorConverter.ConvertFromString(value);
        }

        public static SolidColorBrush ParseToBrush(string value)
        {
            return new SolidColorBrush(Parse(value));
        }

        /// <summary>
        /// Formats a color as "#AARRGGBB".
        /// </summary>
        public static string ColorToString(Color color)
        {
            return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", color.A, color.R, color.G, color.B);
        }

        public static Brush FromArgb(byte a, byte r, byte g, byte b)
        {
            return new SolidColorBrush(Color.FromArgb(a, r, g, b));
        }
    }

    /// <summary>
    /// Renders an element into an <see cref="Image"/>.
    /// </summary>
    public static class FrameworkElementToImageConverter
    {
        public static Image ToImage(FrameworkElement element)
        {
            int width = Math.Max(1, (int)Math.Ceiling(element.ActualWidth));
            int height = Math.Max(1, (int)Math.Ceiling(element.ActualHeight));
            var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            var visual = new DrawingVisual();
            using (DrawingContext context = visual.RenderOpen())
            {
                context.DrawRectangle(new VisualBrush(element), null, new Rect(0, 0, width, height));
            }

            bitmap.Render(visual);
            return new Image { Source = bitmap, Width = width, Height = height };
        }
    }

    /// <summary>
    /// A command that raises a routed event (with <see cref="RoutedEventCommandEventArgs"/>) on the
    /// element given as parameter, else on the focused element.
    /// </summary>
    internal sealed class RoutedEventCommand : ICommand
    {
        private readonly RoutedEvent routedEvent;
        private readonly bool closeAll;

        public RoutedEventCommand(RoutedEvent routedEvent, bool closeAll)
        {
            this.routedEvent = routedEvent;
            this.closeAll = closeAll;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            var target = parameter as UIElement ?? Keyboard.FocusedElement as UIElement;
            if (target != null)
            {
                target.RaiseEvent(new RoutedEventCommandEventArgs(this.routedEvent, parameter, this.closeAll));
            }
        }
    }

    /// <summary>
    /// Base of view models: raises <see cref="PropertyChanged"/>.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// A list that holds its items weakly: collected items drop out.
    /// </summary>
    public class WeakReferenceList<T> : IEnumerable<T> where T : class
    {
        private readonly List<WeakReference> items = new List<WeakReference>();

        public int Count
        {
            get { return this.Alive().Count(); }
        }

        public void Add(T item)
        {
            this.items.Add(new WeakReference(item));
        }

        public bool Remove(T item)
        {
            int index = this.items.FindIndex(r => ReferenceEquals(r.Target, item));
            if (index < 0)
            {
                return false;
            }

            this.items.RemoveAt(index);
            return true;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return this.Alive().ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        private IEnumerable<T> Alive()
        {
            this.items.RemoveAll(r => !r.IsAlive);
            return this.items.Select(r => r.Target as T).Where(t => t != null);
        }
    }

    /// <summary>
    /// Visible gives room for the window icon (a left margin of 16), anything else none.
    /// </summary>
    public class VisibilityToThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility && (Visibility)value == Visibility.Visible ? new Thickness(16, 0, 0, 0) : new Thickness(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Converts a <see cref="Color"/> to a <see cref="SolidColorBrush"/> and back.
    /// </summary>
    public class ColorToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Color ? new SolidColorBrush((Color)value) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var brush = value as SolidColorBrush;
            return brush != null ? (object)brush.Color : null;
        }
    }

    /// <summary>
    /// Moves a control through its common and focus visual states.
    /// </summary>
    public class InteractionHelper
    {
        public InteractionHelper(Control control)
        {
            this.Control = control;
        }

        public Control Control { get; private set; }

        public void UpdateVisualStateBase(bool useTransitions)
        {
            string common = !this.Control.IsEnabled ? "Disabled" : this.Control.IsMouseOver ? "MouseOver" : "Normal";
            VisualStateManager.GoToState(this.Control, common, useTransitions);
            VisualStateManager.GoToState(this.Control, this.Control.IsKeyboardFocusWithin ? "Focused" : "Unfocused", useTransitions);
        }
    }
}

namespace Telerik.Windows.Controls.Design
{
    /// <summary>
    /// Tells whether the controls run in a designer.
    /// </summary>
    public static class Designer
    {
        public static bool IsInDesignMode
        {
            get { return DesignerProperties.GetIsInDesignMode(new DependencyObject()); }
        }
    }
}
