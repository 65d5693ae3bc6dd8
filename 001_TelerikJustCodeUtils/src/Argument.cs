/*
 * Guard helpers that check method arguments and throw ArgumentNullException or ArgumentException
 * carrying the caller's parameter name when a check fails. Every check except the plain null test
 * calls Debug.Assert first, so debug builds report the failure before throwing, while release
 * builds drop the assertion and only throw.
 */
namespace Telerik.JustCode.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    public static class Argument
    {
        public static void MustNotBeNull(object argument, string parameterName)
        {
            if (argument == null)
            {
                throw new ArgumentNullException(parameterName);
            }
        }

        public static void MustNotBeNullOrEmpty(string argument, string parameterName)
        {
            // The null check runs first, so null gives ArgumentNullException and Length is only
            // read on a real string; "" gives ArgumentException.
            MustNotBeNull(argument, parameterName);

            Debug.Assert(argument.Length > 0);

            if (argument.Length == 0)
            {
                throw new ArgumentException("Argument must not be empty.", parameterName);
            }
        }

        public static void MustNotBeEmptyCollection<T>(ICollection<T> collection, string parameterName)
        {
            // No null check here, so a null collection fails with NullReferenceException when
            // Count is read.
            Debug.Assert(collection.Count > 0);
            if (collection.Count <= 0)
            {
                throw new ArgumentException("Argument collection must not be empty.", parameterName);
            }
        }

        public static void MustNotBeNullOrEmptyCollection<T>(ICollection<T> collection, string parameterName)
        {
            // Rejecting null first makes the Count read below safe.
            MustNotBeNull(collection, parameterName);

            Debug.Assert(collection.Count > 0);
            if (collection.Count <= 0)
            {
                throw new ArgumentException("Argument collection must not be empty.", parameterName);
            }
        }

        public static void Assert(bool condition, string message, string parameterName)
        {
            Debug.Assert(condition, message);

            if (!condition)
            {
                throw new ArgumentException(message, parameterName);
            }
        }

        /// <summary>
        /// Without a parameter name, the exception's ParamName stays null.
        /// </summary>
        public static void Assert(bool condition, string message)
        {
            Debug.Assert(condition, message);

            if (!condition)
            {
                throw new ArgumentException(message);
            }
        }
    }
}
