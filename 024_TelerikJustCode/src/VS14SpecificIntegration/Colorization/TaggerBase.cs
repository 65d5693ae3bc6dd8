/*
 * Shared lifecycle for view-bound taggers. It subscribes to view close, application start and
 * stop, and settings changes, and each of these routes to RefreshTags or Clean. RefreshTags
 * cancels pending work and, at below-input priority, checks that the application has started, the
 * settings service exists and the subclass is enabled. If so, it runs Initialize once and enqueues
 * RefreshTagsCoreAsync as a background task; otherwise it cleans. Clean cancels work, calls
 * CleanResources and clears the initialized flag, so the next successful refresh initializes
 * again.
 */
using System;
using Telerik.JustCode.CommonLanguageModel.Abstraction;
using Telerik.JustCode.CommonSettings;
using Telerik.JustCode.Common;
using System.Threading;
using Telerik.JustCode.Settings;
using Telerik.JustCode.Common.Roslyn;
using System.Threading.Tasks;
using Telerik.JustCode.Settings.Options;
using Telerik.JustCode.VS10Integration.Editor.Tagging;
using Microsoft.VisualStudio.Shell;

namespace Telerik.JustCode.VS14SpecificIntegration.Colorization
{
    public abstract class TaggerBase
    {
        protected Microsoft.VisualStudio.Text.Editor.ITextView textView;

        protected ISettingsService settingsService;

        /// <summary>
        /// Whether Initialize has run since the last Clean; read and written only under
        /// initializationLock.
        /// </summary>
        private bool initialized;
        private readonly object initializationLock = new object();
        private readonly BackgroundWorkerQueue backgroundWorkerQueue;

        public TaggerBase(Microsoft.VisualStudio.Text.Editor.ITextView textView)
        {
            this.textView = textView;
            this.textView.Closed += this.OnTextViewClosed;

            this.backgroundWorkerQueue = new BackgroundWorkerQueue();

            // The settings service may not exist yet; each later refresh tries to obtain it again.
            this.EnsureSettingsServiceInitialized();
            JustCodeApplication.Instance.ApplicationStarted += this.OnApplicationStarted;
            JustCodeApplication.Instance.ApplicationStoped += this.OnApplicationStoped;
        }

        protected BackgroundWorkerQueue WorkerQueue
        {
            get { return this.backgroundWorkerQueue; }
        }

        protected virtual bool IsEnabled
        {
            get { return true; }
        }

        protected virtual void OnSettingsChanged()
        {
        }

        protected virtual void OnSettingsServiceInitialized()
        {
        }

        protected abstract void Initialize();

        protected abstract void CleanResources(bool textViewClosed);

        protected abstract Task RefreshTagsCoreAsync(CancellationToken cancellationToken);

        protected async void RefreshTags()
        {
            try
            {
                // The pending refresh is cancelled first, and the token read after that call is
                // the one passed to both the dispatch and the background task.
                this.WorkerQueue.CancelCurrentOperation();
                var cancellationToken = this.WorkerQueue.CancellationToken;

                await this.WorkerQueue.InvokeBelowInputPriority(
                     () =>
                     {
                         // The settings check comes before IsEnabled because subclasses derive
                         // IsEnabled from settings that are first read when the service is
                         // obtained.
                         if (JustCodeApplication.Instance.IsApplicationStarted && this.EnsureSettingsServiceInitialized() && this.IsEnabled)
                         {
                             // Initialization precedes enqueuing so that subscriptions made in
                             // Initialize exist before tags are first computed.
                             this.EnsureInitialized();

                             OperationCancelledExceptionHandler.Handle(() =>
                                 { this.WorkerQueue.EnqueueBackgroundTask(
                                     this.RefreshTagsCoreAsync,
                                     300,
                                     cancellationToken); });
                         }
                         else
                         {
                             // Passing false releases the subclass's resources but keeps the view,
                             // application and settings subscriptions, so a later start or setting
                             // change can refresh again.
                             this.Clean(false);
                         }
                     }, cancellationToken);
            }
            catch(OperationCanceledException)
            {
                // Just swallow it
            }
        }

        private bool EnsureSettingsServiceInitialized()
        {
            // A false return means the service container has no settings service yet.
            if (this.settingsService == null)
            {
                if (JustCodeApplication.Instance.ServiceContainer != null &&
                    JustCodeApplication.Instance.ServiceContainer.SettingsService != null)
                {
                    this.settingsService = JustCodeApplication.Instance.ServiceContainer.SettingsService;
                    this.settingsService.SettingsChanged += this.OnSettingsServiceSettingsChanged;

                    // Called exactly once, when the service is first obtained, so subclasses can
                    // read their initial settings.
                    this.OnSettingsServiceInitialized();
                }
            }

            return this.settingsService != null;
        }

        private void EnsureInitialized()
        {
            lock (this.initializationLock)
            {
                // Repeated refreshes must not subscribe twice.
                if (this.initialized)
                {
                    return;
                }

                this.Initialize();

                this.initialized = true;
            }
        }

        private void OnSettingsServiceSettingsChanged(object sender, EventArgs e)
        {
            this.OnSettingsChanged();
        }

        private void OnApplicationStoped(object sender, EventArgs e)
        {
            this.RefreshTags();
        }

        private void OnApplicationStarted(object sender, EventArgs e)
        {
            this.RefreshTags();
        }

        private void OnTextViewClosed(object sender, EventArgs e)
        {
            this.Clean(textViewClosed: true);
        }

        protected void Clean(bool textViewClosed)
        {
            lock (this.initializationLock)
            {
                // Closing the view removes every event subscription, so application-wide events no
                // longer hold this tagger.
                if (textViewClosed)
                {
                    this.textView.Closed -= this.OnTextViewClosed;
                    JustCodeApplication.Instance.ApplicationStarted -= this.OnApplicationStarted;
                    JustCodeApplication.Instance.ApplicationStoped -= this.OnApplicationStoped;
                    if (this.settingsService != null)
                    {
                        this.settingsService.SettingsChanged -= this.OnSettingsServiceSettingsChanged;
                    }
                }

                // When Initialize has not run since the last Clean, there is nothing to release,
                // though the unsubscriptions above still happen.
                if (!this.initialized)
                {
                    return;
                }

                this.WorkerQueue.CancelCurrentOperation();

                this.CleanResources(textViewClosed);

                // Reset so that the next enabled refresh calls Initialize again.
                this.initialized = false;
            }
        }
    }
}
