/*
 * Activates a Windows Store app behind a small waiting form and reports the outcome to a profiler
 * controller over WCF. Loading the form starts a background thread. On each of up to nine
 * attempts, that thread opens a channel to the controller's endpoint, subscribes this launcher
 * process, and then runs activation and the started report on the UI thread. Once activation
 * yields a process id, it is kept across attempts and the app is not activated again. When the
 * attempts end, the thread stores the outcome on the activation manager and closes the form, which
 * refuses to close until then.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using Telerik.JustTrace.Api.Session.Controller;

namespace Telerik.JustTrace.CommandServer
{
    internal partial class LaunchingForm : Form
    {
        /// <summary>
        /// Guards shouldCancelEvent between the launch thread and the FormClosing handler.
        /// </summary>
        private readonly object syncObj = new object();
        /// <summary>
        /// While true, every close request is cancelled, so the form stays open until the launch
        /// thread finishes.
        /// </summary>
        private volatile bool shouldCancelEvent;
        private readonly Thread launchThread;
        private readonly ApplicationActivationManager appMan;
        /// <summary>
        /// Becomes nonzero once activation returns a process id; later attempts then skip
        /// subscribing and activating and only retry the report.
        /// </summary>
        private volatile int windowsStoreAppProcessId;

        public LaunchingForm(ApplicationActivationManager appMan)
        {
            this.appMan = appMan;
            // Background, so a launch loop that is still running does not keep the process alive.
            this.launchThread = new Thread(this.OnThread) { IsBackground = true };
            this.shouldCancelEvent = true;
            this.InitializeComponent();
        }
        private void OnLoad(object sender, EventArgs e)
        {
            this.launchThread.Start();
        }

        private void OnThread()
        {
            // The pre-decrement gives nine attempts: idx runs from 9 down to 1, and the loop exits
            // when it reaches 0.
            int idx = 10;
            int processId = 0;
            using (var process = Process.GetCurrentProcess())
            {
                processId = process.Id;
            }
            bool success = false;
            while (--idx > 0)
            {
                DebugConsole.OutputDebugString("JTCS: OnThread\n");
                try
                {
                    Action rep_start = null;
                    {
                        var binding = BindingFactory.CreateBinding();
                        var svc = ChannelFactory<IProfilerNotification>.CreateChannel(binding, new EndpointAddress(this.appMan.ControllerSvcEndPointUriString));
                        var ret = 0;
                        if (this.windowsStoreAppProcessId == 0)
                        {
                            ret = svc.SubscribeLauncher(processId);
                        }
                        // ret stays 0 when subscribing was skipped, so an app that is already
                        // running still gets its report retried.
                        if (ret == 0)
                        {
                            success = false;

                            if (rep_start == null)
                            {
                                rep_start = new Action(() =>
                                {
                                    try
                                    {
                                        DebugConsole.OutputDebugString("JTCS: Focus " + this.Focus());
                                        if (this.windowsStoreAppProcessId == 0)
                                        {
                                            this.windowsStoreAppProcessId = this.appMan.ActivateApplication();
                                        }
                                        if (this.windowsStoreAppProcessId != 0)
                                        {
                                            ret = svc.ReportWindowsStoreAppStarted(
                                              this.windowsStoreAppProcessId,
                                              this.appMan.SessionId,
                                              this.appMan.AppUserModelId);
                                            // Only -1 from the controller counts as a failed
                                            // report; any other value marks the attempt as
                                            // successful.
                                            if (ret != -1)
                                            {
                                                success = true;
                                            }
                                            else
                                            {
                                                DebugConsole.OutputDebugString("JTCS: Report " + ret);
                                            }
                                        }
                                        else
                                        {
                                            DebugConsole.OutputDebugString("JTCS: ActrivateApplication " + this.windowsStoreAppProcessId);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        DebugConsole.OutputDebugString("JTCS: " + e.ToString());
                                    }
                                });
                            }
                            // Invoke blocks until the action finishes on the UI thread, so success
                            // is already set when it is checked below.
                            this.Invoke(rep_start);
                            if (success)
                            {
                                ((IClientChannel)svc).Close();
                                break;
                            }
                        }
                        else
                        {
                            DebugConsole.OutputDebugString("JTCS: SubscribeLauncher " + ret);
                        }
                        // Each attempt's channel holds a session on the controller until closed.
                        ((IClientChannel)svc).Close();
                    }
                }
                catch (Exception e)
                {
                    DebugConsole.OutputDebugString("JTCS: " + e.ToString());
                }
                // Waits one second between attempts; a successful attempt breaks out of the loop
                // before reaching this.
                Thread.Sleep(1000);
            }
            // Stays false if all nine attempts failed.
            this.appMan.Success = success;
            lock (this.syncObj)
            {
                this.shouldCancelEvent = false;
            }
            // Close must run on the UI thread that owns the form; at this point FormClosing no
            // longer cancels it.
            this.Invoke(
                new Action(
                    () =>
                    {
                        try
                        {
                            this.Close();
                        }
                        catch (Exception e)
                        {
                            DebugConsole.OutputDebugString("JTCS: " + e.ToString());
                        }
                    }
                    )
                );
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            lock (this.syncObj)
            {
                // Cancels any close request, from the user or the system, until the launch thread
                // clears the flag.
                e.Cancel = this.shouldCancelEvent;
            }
        }
    }
}
