/*
 * Declares a sealed marker attribute, usable once per parameter and carrying no data.
 */
using System;

namespace System.Runtime.CompilerServices {
  [AttributeUsage(AttributeTargets.Parameter, AllowMultiple=false)]
  public sealed class CallerMemberNameAttribute : Attribute {}
}
