namespace Telerik.JustTrace.Api.Session.Common
{
    using System;

    /// <summary>
    /// The profilee runs but no profiler is attached to it.
    /// </summary>
    [Serializable]
    public class ProfilerNotAttachedException : Exception
    {
        public ProfilerNotAttachedException()
            : base("The profiler is not attached to the target process.")
        {
        }
    }

    /// <summary>
    /// No profilee has reported to the session yet.
    /// </summary>
    [Serializable]
    public class ProfilerCommunicationNotEstablishedException : Exception
    {
        public ProfilerCommunicationNotEstablishedException()
            : base("Communication with the profiler has not been established.")
        {
        }
    }

    [Serializable]
    public class ProfilerCommandFailedException : Exception
    {
        public ProfilerCommandFailedException(string message)
            : base(message)
        {
        }
    }

    [Serializable]
    public class TargetProcessEndedException : Exception
    {
        public TargetProcessEndedException(string message)
            : base(message)
        {
        }
    }
}
