/*
 * Turns the native performance profiler on or off and reads its state, in two forms: one throws
 * ProfilerNotAttachedException when the profiler is absent, the other ignores it.
 */
namespace Telerik.JustTrace.Profiler.Api
{
  public static class PerformanceController
  {
    public static bool IsProfilerAttached
    {
      get { return NativeImports.IsProfilerAttached; }
    }

    public static bool IsProfilerEnabled
    {
      get { return GetProfilerEnabledImpl(throwOnError: true); }
      set { SetProfilerEnabledImpl(value, throwOnError: true); }
    }

    public static bool IsProfilerEnabledNoThrow
    {
      get { return GetProfilerEnabledImpl(throwOnError: false); }
      set { SetProfilerEnabledImpl(value, throwOnError: false); }
    }

    private static void SetProfilerEnabledImpl(bool value, bool throwOnError)
    {
      NativeImports.WrapProfilerCall(() => NativeImports.SetPerformanceProfilerEnabled(value), throwOnError);
    }

    private static bool GetProfilerEnabledImpl(bool throwOnError)
    {
      // This stays false if the native call fails while errors are suppressed, so a missing
      // profiler reads as disabled.
      bool res = false;
      // The lambda assigns the captured local, which lets the result leave the void delegate.
      NativeImports.WrapProfilerCall(() => res = NativeImports.IsPerformanceProfilerEnabled(), throwOnError);

      return res;
    }
  }
}
