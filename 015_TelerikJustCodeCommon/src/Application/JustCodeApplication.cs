/*
 * Holds the extension's single process-wide state. Start stores the service container, marks the
 * application started and raises ApplicationStarted. Stop clears the flag, raises
 * ApplicationStoped and only then drops the container. JustCodeCreationTimeMetadata names a
 * part-metadata key and its Late value.
 */
using System;
using Telerik.JustCode.Services;

namespace Telerik.JustCode
{
    /// <summary>The running extension: its services, and whether it is started.</summary>
    public class JustCodeApplication
    {
        private static readonly JustCodeApplication instance = new JustCodeApplication();

        private JustCodeApplication()
        {
        }

        public static JustCodeApplication Instance
        {
            get { return instance; }
        }

        public event EventHandler ApplicationStarted;

        public event EventHandler ApplicationStoped;

        public IJustCodeServiceContainer ServiceContainer { get; private set; }

        public bool IsApplicationStarted { get; private set; }

        /// <summary>
        /// A second Start replaces the container and raises ApplicationStarted again.
        /// </summary>
        public void Start(IJustCodeServiceContainer serviceContainer)
        {
            this.ServiceContainer = serviceContainer;
            this.IsApplicationStarted = true;
            var handler = this.ApplicationStarted;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public void Stop()
        {
            this.IsApplicationStarted = false;
            var handler = this.ApplicationStoped;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }

            // Cleared after the handlers run, so ApplicationStoped subscribers can still read
            // ServiceContainer.
            this.ServiceContainer = null;
        }
    }

    /// <summary>The part metadata that tells when a part is composed.</summary>
    public static class JustCodeCreationTimeMetadata
    {
        public const string JustCodeCreationMetadataName = "JustCodeCreationTimeMetadata";

        public const int Late = 2;
    }
}
