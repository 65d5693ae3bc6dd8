/*
 * Forces a full garbage collection and a finalizer pass, then asks the native profiler library for
 * a memory snapshot through the shared error wrapper.
 */
namespace Telerik.JustTrace.Profiler.Api
{
  using System;

  public static class MemoryController
  {
    public static bool IsProfilerAttached
    {
      get { return NativeImports.IsProfilerAttached; }
    }

    public static void GetSnapshot(bool throwOnError = true)
    {
  		GC.Collect();
      GC.WaitForPendingFinalizers();

      NativeImports.WrapProfilerCall(() => NativeImports.GetMemoryProfilerSnapshot(), throwOnError);
    }
  }
}
