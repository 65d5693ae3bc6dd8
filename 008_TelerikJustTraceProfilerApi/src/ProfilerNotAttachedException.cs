/*
 * Raised when a profiler call finds no native library or entry point, carrying the original
 * failure as its inner exception.
 */
namespace Telerik.JustTrace.Profiler.Api
{
  using System;
  using System.Runtime.Serialization;

  [Serializable]
  public class ProfilerNotAttachedException : Exception
  {
    public ProfilerNotAttachedException()
      : this(null)
    {
    }

    public ProfilerNotAttachedException(Exception innerException)
      : base("JustTrace profiler is not attached. Please make sure to run the program in a JustTrace profiling session.", innerException)
    {
    }

    /// <summary>
    /// This is the serialization constructor that the Serializable type needs.
    /// </summary>
    protected ProfilerNotAttachedException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }
  }
}
