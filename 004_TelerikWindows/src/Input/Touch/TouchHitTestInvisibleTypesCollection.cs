/*
 * Holds the full type names whose elements TouchManager treats as not touch hit-test visible, and
 * is seeded on creation with common standard controls. Entries are keyed by full name, so
 * registering a Type and registering its full name string are equivalent. Adding a duplicate or
 * removing an absent name changes nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Telerik.Windows.Input.Touch
{
    public class TouchHitTestInvisibleTypesCollection : IEnumerable<string>
    {
        private readonly HashSet<string> types;

        internal TouchHitTestInvisibleTypesCollection()
        {
            this.types = new HashSet<string>();
            this.RegisterDefaultTouchHitTestInvisibleTypes();
        }

        public void RegisterType(Type type)
        {
            // Only the full name is stored, so Contains matches the exact runtime type and not
            // types derived from a registered one.
            this.types.Add(type.FullName);
        }

        public void RegisterType(string fullName)
        {
            this.types.Add(fullName);
        }

        public void UnregisterType(Type type)
        {
            this.UnregisterType(type.FullName);
        }

        public void UnregisterType(string fullName)
        {
            this.types.Remove(fullName);
        }

        /// <summary>
        /// Enumerates in HashSet order, which is not guaranteed to be registration order.
        /// </summary>
        public IEnumerator<string> GetEnumerator()
        {
            return this.types.GetEnumerator();
        }

        internal bool Contains(Type type)
        {
            // Lookup by the runtime type's full name, checked by TouchManager for each element and
            // ancestor under a touch.
            return this.types.Contains(type.FullName);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.types.GetEnumerator();
        }

        private void RegisterDefaultTouchHitTestInvisibleTypes()
        {
            this.RegisterType(typeof(Button));
            this.RegisterType(typeof(CheckBox));
            this.RegisterType(typeof(ComboBox));
            this.RegisterType(typeof(TextBox));
            this.RegisterType(typeof(ListBox));
            this.RegisterType(typeof(RadioButton));
            this.RegisterType(typeof(ScrollBar));
            // Registered by name rather than through typeof, yet Contains still matches an element
            // of this type by its full name.
            this.RegisterType("System.Windows.Controls.RichTextBox");
            this.RegisterType(typeof(DatePicker));
            this.RegisterType(typeof(ListView));
            this.RegisterType(typeof(Expander));
            this.RegisterType(typeof(TabControl));
        }
    }
}
