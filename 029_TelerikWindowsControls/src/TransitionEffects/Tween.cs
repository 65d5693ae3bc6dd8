using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;

namespace Telerik.Windows.Controls.TransitionEffects
{
    /// <summary>
    /// Moves numeric properties of an object (by name) to target values over a short time, easing out.
    /// The layout undo/redo commands use it to animate shapes to their new positions.
    /// </summary>
    internal static class Tween
    {
        private static readonly TimeSpan Duration = TimeSpan.FromMilliseconds(300);

        /// <summary>
        /// Starts animating the named double properties of <paramref name="target"/> to the given values.
        /// </summary>
        public static void To(object target, IDictionary<string, double> values)
        {
            var properties = values
                .Select(v => new { Property = target.GetType().GetProperty(v.Key, BindingFlags.Public | BindingFlags.Instance), Target = v.Value })
                .Where(p => p.Property != null && p.Property.CanRead && p.Property.CanWrite && p.Property.PropertyType == typeof(double))
                .Select(p => new { p.Property, p.Target, Start = (double)p.Property.GetValue(target, null) })
                .ToList();
            if (properties.Count == 0)
            {
                return;
            }

            DateTime start = DateTime.Now;
            var timer = new DispatcherTimer(DispatcherPriority.Render) { Interval = TimeSpan.FromMilliseconds(15) };
            timer.Tick += (s, e) =>
            {
                double progress = Math.Min(1d, (DateTime.Now - start).TotalMilliseconds / Duration.TotalMilliseconds);
                double eased = 1 - Math.Pow(1 - progress, 3);
                foreach (var p in properties)
                {
                    p.Property.SetValue(target, progress >= 1 ? p.Target : p.Start + ((p.Target - p.Start) * eased), null);
                }

                if (progress >= 1)
                {
                    timer.Stop();
                }
            };
            timer.Start();
        }
    }
}
