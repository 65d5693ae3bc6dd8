/*
 * Declares the P/Invoke entry points into the native profiler library and the helpers that the
 * public controllers use around them. A profiler counts as attached when that library is already
 * loaded in the process. WrapProfilerCall turns a missing library or entry point into
 * ProfilerNotAttachedException, or ignores it.
 */
namespace Telerik.JustTrace.Profiler.Api
{
  using System;
  using System.Runtime.InteropServices;

  internal class NativeImports
  {
    [DllImport(CoreProfilersDllName, EntryPoint = "SetPerformanceProfilerEnabled")]
    public static extern void SetPerformanceProfilerEnabled(
      [MarshalAs(UnmanagedType.Bool)] bool enabled);

    [DllImport(CoreProfilersDllName, EntryPoint = "IsPerformanceProfilerEnabled")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool IsPerformanceProfilerEnabled();

    [DllImport(CoreProfilersDllName, EntryPoint = "GetMemoryProfilerSnapshot")]
    public static extern void GetMemoryProfilerSnapshot();

    public static bool IsProfilerAttached
    {
      get
      {
        try
        {
          // GetModuleHandle returns a zero handle when the library is not loaded in this process,
          // and that is read as no profiler attached.
          IntPtr justTraceCoreProfilersHandle = GetModuleHandle(CoreProfilersDllName);

          return justTraceCoreProfilersHandle.ToInt64() != 0;
        }
        catch
        {
          return false;
        }
      }
    }

    /// <summary>
    /// Only DllNotFoundException and EntryPointNotFoundException are caught, so any other exception
    /// from the call passes through unchanged.
    /// </summary>
    internal static void WrapProfilerCall(Action call, bool throwOnError)
    {
      Exception ex = null;

      try
      {
        call();
      }
      catch (EntryPointNotFoundException e)
      {
        ex = e;
      }
      catch (DllNotFoundException e)
      {
        ex = e;
      }

      if (ex != null)
      {
        // When throwOnError is false the failure is dropped, and callers get whatever default they
        // set before the call.
        if (throwOnError)
        {
          throw new ProfilerNotAttachedException(ex);
        }
      }
    }

    public const string CoreProfilersDllName = "Telerik.JustTrace.CoreProfilers.dll";

    [DllImport("kernel32.dll", EntryPoint = "GetModuleHandle", CharSet = CharSet.Auto)]
    static extern IntPtr GetModuleHandle(
      [MarshalAs(UnmanagedType.LPTStr)] string lpModuleName);

    internal delegate void Action();
  }
}
