/*
 * Tells which Windows version the current process runs on by comparing
 * Environment.OSVersion.Version with fixed version constants. Every check goes through one shared
 * SimpleVersionComparer that looks only at the major and minor numbers, so build and revision
 * never matter. The exact-match properties return true only for their own major.minor pair, while
 * Windows8OrLater accepts 6.2 and anything higher. Compare exposes the same comparer for callers'
 * own Version values.
 */
using System;
using System.Collections.Generic;

namespace Telerik.JustTrace.Api.Utilities
{
    public static class OSVersionHelper
    {
        public static readonly Version WindowsXPVersion = new Version(5, 1);
        public static readonly Version Windows2003Version = new Version(5, 2);
        public static readonly Version WindowsVistaVersion = new Version(6, 0);
        public static readonly Version Windows7Version = new Version(6, 1);
        public static readonly Version Windows8Version = new Version(6, 2);
        public static readonly Version Windows81Version = new Version(6, 3);

        public static int Compare(Version x, Version y)
        {
            return verComparer.Compare(x, y);
        }

        public static bool WindowsVista
        {
            get
            {
                var v = Environment.OSVersion.Version;
                return verComparer.Compare(v, WindowsVistaVersion) == 0;
            }
        }

        public static bool Windows7
        {
            get
            {
                // For example, a reported 6.1.7601 compares equal to 6.1, because the build number
                // is ignored.
                var v = Environment.OSVersion.Version;
                return verComparer.Compare(v, Windows7Version) == 0;
            }
        }

        public static bool Windows8
        {
            get
            {
                var v = Environment.OSVersion.Version;
                return verComparer.Compare(v, Windows8Version) == 0;
            }
        }

        public static bool Windows81
        {
            get
            {
                var v = Environment.OSVersion.Version;
                return verComparer.Compare(v, Windows81Version) == 0;
            }
        }

        public static bool Windows8OrLater
        {
            get
            {
                var v = Environment.OSVersion.Version;
                // True for 6.2, 6.3 and any later version such as 10.0.
                return verComparer.Compare(v, Windows8Version) >= 0;
            }
        }

        /// <summary>
        /// Static field initializers run before any static member is used, so the properties above
        /// can rely on this comparer even though it is declared after them.
        /// </summary>
        private static readonly SimpleVersionComparer verComparer = new SimpleVersionComparer();

        private class SimpleVersionComparer : IComparer<Version>
        {
            #region IComparer<Version> Members

            /// <summary>
            /// Checks only the major and minor version numebers
            /// </summary>
            public int Compare(Version x, Version y)
            {
                int res;
                // Minor is compared only when Major ties; for 6.1 against 6.2 the majors match and
                // then 1 < 2 gives a negative result. A null x or y throws NullReferenceException.
                if ((res = x.Major.CompareTo(y.Major)) == 0)
                {
                    res = x.Minor.CompareTo(y.Minor);
                }

                return res;
            }

            #endregion
        }
    }
}
