/*
 * Wraps a Process found to host a CLR, together with its detected CLR version strings, and raises
 * PropertyChanged when a private setter changes a value. OnPropertyChanged also derives state: a
 * change to Process or IsRunning refreshes the cached Id and ProcessName, so setting one property
 * can raise further events before its own event reaches subscribers. Dispose releases the wrapped
 * Process. After deserialization the Process is null, while the cached id and name keep their
 * serialized values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections;
using System.ComponentModel;

namespace Telerik.JustTrace.Api.Targets.RuntimeProfiling
{
    /// <summary>
    /// Managed process with information about clr version and process id.
    /// </summary>
    [Serializable]
    public class ManagedProcess : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Not serialized, so a deserialized instance has no Process and relies on the cached
        /// fields below.
        /// </summary>
        [NonSerializedAttribute]
        Process process;

        string[] clrVersions;
        private ClrVersion clrVersion;
        /// <summary>
        /// -1 marks an id not yet read; the Id getter fills it lazily.
        /// </summary>
        int processId = -1;
        string processName = string.Empty;
        bool isRunning;
        readonly string url = string.Empty;

        /// <summary>
        /// Occurs when a property has changed.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        internal ManagedProcess(Process process, IEnumerable<string> clrVersions)
        {
            if (process == null)
            {
                throw new ArgumentNullException("process");
            }

            // A null version list stays null; otherwise it is copied into a new array.
            this.ClrVersions = clrVersions == null ? null : clrVersions.ToArray<string>();
            // Process must be set before IsRunning becomes true, because the IsRunning handler
            // reads Process.Id. In the reverse order it would dereference a null Process.
            this.Process = process;
            this.IsRunning = true;
        }

        /// <summary>
        /// Gets the clr version.
        /// </summary>
        public ClrVersion ClrVersion
        {
            get
            {
                return this.clrVersion;
            }

            private set
            {
                if (value != this.clrVersion)
                {
                    this.clrVersion = value;
                    this.NotifyPropertyChanged("ClrVersion");
                }
            }
        }

        /// <summary>
        /// List of all detected CLR version.
        /// </summary>
        public string[] ClrVersions
        {
            get
            {
                return this.clrVersions;
            }

            private set
            {
                // Compares array references, so assigning an equal but different array still
                // raises both notifications.
                if (value != this.clrVersions)
                {
                    this.clrVersions = value;
                    this.NotifyPropertyChanged("ClrVersions");
                    this.NotifyPropertyChanged("ClrVersionsSummary");
                }
            }
        }

        /// <summary>
        /// Gets the process.
        /// </summary>
        public Process Process
        {
            get
            {
                return this.process;
            }

            private set
            {
                if (value != this.process)
                {
                    this.process = value;
                    this.NotifyPropertyChanged("Process");
                }
            }
        }

        /// <summary>
        /// Gets the clr versions summary.
        /// </summary>
        public string ClrVersionsSummary
        {
            get
            {
                // Joins the versions with ", ", so ["A", "B"] gives "A, B", and null or empty
                // gives "".
                if (this.ClrVersions == null || this.ClrVersions.Length == 0)
                {
                    return string.Empty;
                }

                StringBuilder retVal = new StringBuilder();
                retVal.Append(this.ClrVersions[0]);
                for (int i = 1; i < this.ClrVersions.Length; i++)
                {
                    retVal.AppendFormat(", {0}", this.ClrVersions[i]);
                }

                return retVal.ToString();
            }
        }


        /// <summary>
        /// Gets the procsee id.
        /// </summary>
        public int Id
        {
            get
            {
                // A cached id is returned without touching the Process.
                if (this.processId != -1)
                {
                    return this.processId;
                }
                try
                {
                    this.Id = this.process.Id;
                }
                catch
                {
                    // When Process.Id throws, -1 stays cached, so the next call tries again.
                    this.Id = -1;
                }

                return this.processId;
            }

            private set
            {
                if (value != this.processId)
                {
                    this.processId = value;
                    this.NotifyPropertyChanged("Id");
                }
            }
        }



        /// <summary>
        /// Gets the process name.
        /// </summary>
        public string ProcessName
        {
            get
            {
                return this.processName;
            }

            private set
            {
                if (value != this.processName)
                {
                    this.processName = value;
                    this.NotifyPropertyChanged("ProcessName");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is running.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is running; otherwise, <c>false</c>.
        /// </value>
        public bool IsRunning
        {
            get
            {
                return this.isRunning;
            }

            private set
            {
                if (value != this.isRunning)
                {
                    this.isRunning = value;
                    this.NotifyPropertyChanged("IsRunning");
                }
            }
        }

        /// <summary>
        /// Notifies the property changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void NotifyPropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        protected virtual void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Becoming running caches the live id and name.
                case "IsRunning":
                    if (this.IsRunning)
                    {
                        this.Id = this.Process.Id;
                        this.ProcessName = this.GetProcessName();
                    }
                    break;
                // A new Process refreshes the id only while running, but always refreshes the
                // name.
                case "Process":
                    if (this.IsRunning)
                    {
                        this.Id = this.Process.Id;
                    }
                    this.ProcessName = this.GetProcessName();
                    break;
            }

            // Copying the handler first means that a subscriber removed between the null check and
            // the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        private string GetProcessName()
        {
            // The name comes from url when set, then from the live process name while running,
            // then from the start info's file name, and otherwise from the last cached name.
            if (! string.IsNullOrEmpty(this.url))
            {
                return this.url;
            }

            if (this.IsRunning)
            {
                return this.Process.ProcessName;
            }

            if (this.Process.StartInfo != null)
            {
                return Path.GetFileName(this.Process.StartInfo.FileName);
            }

            return this.processName;
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Releases the wrapped Process, including those handed over by
            // ClrHelper.GetManagedProcesses.
            if (this.process != null)
            {
                this.process.Dispose();
            }
        }
    }
}
