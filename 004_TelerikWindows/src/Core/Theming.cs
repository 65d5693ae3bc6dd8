using System;
using System.Windows;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A control that applies its theme again when asked.
    /// </summary>
    public interface IThemable
    {
        void ResetTheme();
    }

    /// <summary>
    /// Marks a control class that takes a theme.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ThemableAttribute : Attribute
    {
    }

    /// <summary>
    /// A named theme; its styles are found under <see cref="ThemeResourceKey"/>s.
    /// </summary>
    public class Theme
    {
        public Theme()
        {
            this.Name = this.GetType().Name.EndsWith("Theme", StringComparison.Ordinal) && this.GetType() != typeof(Theme)
                ? this.GetType().Name.Substring(0, this.GetType().Name.Length - "Theme".Length)
                : this.GetType().Name;
        }

        public Theme(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }

        public override string ToString()
        {
            return this.Name;
        }
    }

    /// <summary>
    /// The resource key of a control's style in a theme: equal by theme name and control type.
    /// </summary>
    public class ThemeResourceKey : ResourceKey
    {
        public ThemeResourceKey(Theme theme, Type elementType)
        {
            this.Theme = theme;
            this.ElementType = elementType;
        }

        public Theme Theme { get; private set; }

        public Type ElementType { get; private set; }

        public override System.Reflection.Assembly Assembly
        {
            get { return this.ElementType != null ? this.ElementType.Assembly : null; }
        }

        /// <summary>
        /// Gets the default style key of a control type in a theme: the type itself when there is no
        /// theme (so the control's style in Themes/Generic.xaml applies), else a theme key.
        /// </summary>
        public static object GetDefaultStyleKey(Theme theme, Type elementType)
        {
            if (theme == null)
            {
                return elementType;
            }

            return new ThemeResourceKey(theme, elementType);
        }

        public override bool Equals(object obj)
        {
            var other = obj as ThemeResourceKey;
            return other != null && other.ElementType == this.ElementType && string.Equals(Convert.ToString(other.Theme), Convert.ToString(this.Theme), StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return (this.ElementType != null ? this.ElementType.GetHashCode() : 0) ^ Convert.ToString(this.Theme).GetHashCode();
        }

        public override string ToString()
        {
            return Convert.ToString(this.Theme) + ":" + (this.ElementType != null ? this.ElementType.Name : string.Empty);
        }
    }

    /// <summary>
    /// Attaches a theme to a control and picks the control's default style for it.
    /// </summary>
    public static class StyleManager
    {
        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.RegisterAttached("Theme", typeof(Theme), typeof(StyleManager), new PropertyMetadata(null, OnThemeChanged));

        /// <summary>
        /// Gets or sets the theme of controls with no theme of their own (null: the default styles).
        /// </summary>
        public static Theme ApplicationTheme { get; set; }

        public static Theme GetTheme(DependencyObject element)
        {
            return (Theme)element.GetValue(ThemeProperty);
        }

        public static void SetTheme(DependencyObject element, Theme value)
        {
            element.SetValue(ThemeProperty, value);
        }

        /// <summary>
        /// Gives the child the parent's theme, when the parent has one.
        /// </summary>
        public static void SetThemeFromParent(DependencyObject child, DependencyObject parent)
        {
            if (child == null || parent == null)
            {
                return;
            }

            Theme theme = GetTheme(parent);
            if (theme != null && GetTheme(child) != theme)
            {
                SetTheme(child, theme);
            }
        }

        /// <summary>
        /// Sets the control's default style key for its theme (or the application theme).
        /// </summary>
        public static void SetDefaultStyleKey(FrameworkElement control, Type type)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            control.SetValue(StyleKeyAccess.Property, ThemeResourceKey.GetDefaultStyleKey(GetTheme(control) ?? ApplicationTheme, type));
        }

        private static void OnThemeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var themable = d as IThemable;
            if (themable != null)
            {
                themable.ResetTheme();
            }
        }

        /// <summary>
        /// Reaches the protected <see cref="FrameworkElement.DefaultStyleKeyProperty"/>.
        /// </summary>
        private sealed class StyleKeyAccess : FrameworkElement
        {
            internal static DependencyProperty Property
            {
                get { return DefaultStyleKeyProperty; }
            }
        }
    }

    /// <summary>
    /// Registers dependency properties as <see cref="DependencyProperty"/> does.
    /// </summary>
    public static class DependencyPropertyExtensions
    {
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata metadata = null)
        {
            return DependencyProperty.Register(name, propertyType, ownerType, metadata);
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata metadata = null)
        {
            return DependencyProperty.RegisterAttached(name, propertyType, ownerType, metadata);
        }

        public static DependencyPropertyKey RegisterReadOnly(string name, Type propertyType, Type ownerType, PropertyMetadata metadata = null)
        {
            return DependencyProperty.RegisterReadOnly(name, propertyType, ownerType, metadata);
        }
    }
}
