/*
 * Implements the IIS helper operations with ServerManager: listing pool accounts, mapping a URL to
 * its pool, restarting pools or IIS, waiting for a worker process, and listing applications with
 * their URLs. ServerManager instances are opened and disposed locally, so nothing is cached
 * between calls. Pool restarts go through RestartAppPool. When that route fails, RestartIIS and
 * StopWorkerProcess fall back to base-class methods. Most IIS errors are swallowed or logged;
 * WaitForWorkerProcessId throws when the URL's pool cannot be found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Web.Administration;
using Telerik.JustTrace.Api.Security;
using Telerik.JustTrace.Util;

namespace Telerik.JustTrace.Api.Utilities {
    internal class IIS7Helper : IISHelperBase {
        /// <summary>
        /// Passes a result from ParseApplicationUrl to GetAllApplications. It is set once parsing
        /// gets past the binding check, then copied into AppInfo.IsHttpUrl for the same
        /// application.
        /// </summary>
        bool isHttpUrl = true;


        #region IISHelperBase members

        /// <summary>
        /// Adds one account name per pool with a recognised identity type. The list is not
        /// de-duplicated, so two LocalSystem pools add that name twice, and a pool whose settings
        /// throw when read is skipped.
        /// </summary>
        public override IEnumerable<string> GetAllAppPoolsAccounts() {
            List<string> result = new List<string>();
            using (ServerManager sm = new ServerManager()) {
                foreach (ApplicationPool appPool in sm.ApplicationPools) {
                    try {
                        string identity = null;
                        switch (appPool.ProcessModel.IdentityType) {
                            case ProcessModelIdentityType.ApplicationPoolIdentity:
                                identity = appPool.Name;
                                break;

                            case ProcessModelIdentityType.LocalService:
                                identity = SecurityHelper.LocalServiceAccountName;
                                break;

                            case ProcessModelIdentityType.LocalSystem:
                                identity = SecurityHelper.LocalSystemAccountName;
                                break;

                            case ProcessModelIdentityType.NetworkService:
                                identity = SecurityHelper.NetworkServiceAccountName;
                                break;

                            case ProcessModelIdentityType.SpecificUser:
                                identity = appPool.ProcessModel.UserName;
                                break;

                            default:
                                // Inside the switch, continue moves on to the next pool, so an
                                // unrecognised identity type adds nothing.
                                continue;
                        }

                        result.Add(identity);
                    }
                    catch {
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Scans every site binding whose scheme, host header and port match the URI, then takes
        /// the deepest application path that prefixes the local path. A match through a binding
        /// with no host header is provisional: later matches overwrite it. Returns null if nothing
        /// matches.
        /// </summary>
        private string GetAppPool(Uri uri) {
            string result = null;
            bool isGenAppWithHostHeader = false;
            using (ServerManager sm = new ServerManager()) {
                foreach (Site site in sm.Sites) {
                    foreach (Binding binding in site.Bindings) {
                        int port = int.MinValue;
                        // BindingInformation has the form address:port:host. A port that fails to
                        // parse becomes 0; port stays int.MinValue, which matches any port, only
                        // when there is no second part.
                        string[] parts = binding.BindingInformation.Split(':');
                        if (parts != null && parts.Length > 1) {
                            int.TryParse(parts[1], out port);
                        }
                        if (string.Compare(binding.Protocol, uri.Scheme, true) == 0) {
                            if (string.IsNullOrEmpty(parts[2]) || string.Compare(binding.Host, uri.Host, true) == 0) {
                                if (port == int.MinValue || port == uri.Port) {
                                    List<Application> apps = site.Applications.ToList();
                                    // Among paths that prefix the same URL, a longer one sorts
                                    // higher, so for /shop/cart the /shop application is accepted
                                    // first and / is then rejected because it does not start with
                                    // /shop.
                                    apps.Sort((x, y) => { return y.Path.CompareTo(x.Path); });
                                    string applicationPath = "";
                                    foreach (Application app in apps) {
                                        if (uri.LocalPath.StartsWith(app.Path, StringComparison.OrdinalIgnoreCase)) {
                                            if (app.Path.StartsWith(applicationPath, StringComparison.OrdinalIgnoreCase)) {
                                                result = app.ApplicationPoolName;
                                                applicationPath = app.Path;
                                                isGenAppWithHostHeader = string.IsNullOrEmpty(parts[2]);
                                            }
                                        }
                                    }

                                    // Stops at the first host-specific match. This break only
                                    // leaves the binding loop, so the same test is repeated for
                                    // the site loop.
                                    if (!string.IsNullOrEmpty(result) && !isGenAppWithHostHeader) {
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(result) && !isGenAppWithHostHeader) {
                        break;
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// When fullRestart is false, restarts the named pool only if it has worker processes, and
        /// counts the attempt as success even when the pool is missing or idle. A full IIS restart
        /// runs when fullRestart is true or the ServerManager route throws.
        /// </summary>
        public override bool RestartIIS(int milliseconds, bool fullRestart, string appPoolName) {
            bool result = false;


            if (!fullRestart) {
                try {
                    using (ServerManager server = new ServerManager()) {
                        ApplicationPool appPool = server.ApplicationPools[appPoolName];
                        if (appPool != null && appPool.WorkerProcesses != null && appPool.WorkerProcesses.Count != 0) {
                            RestartAppPool(appPool, milliseconds);
                        }
                    }
                    result = true;
                }
                catch {
                }
            }

            if (!result) {
                result = FullIisRestart(milliseconds);
            }

            return result;
        }


        /// <summary>
        /// Polls every 250 ms until a running worker process of the URL's pool appears, returning
        /// its id, or until time runs out, returning 0. The sleep precedes each check, so a limit
        /// of 1000 ms gives roughly four checks.
        /// </summary>
        public override int WaitForWorkerProcessId(Uri uri, int milliseconds) {
            string appPoolName = GetAppPool(uri);
            if (appPoolName == null) {
                throw new IISConfigException("Cannot determine the Application Pool that hosts " + uri);
            }

            int processId = 0;
            DateTime startTime = DateTime.Now;
            while ((DateTime.Now - startTime).TotalMilliseconds < milliseconds) {
                Thread.Sleep(250);

                using (ServerManager server = new ServerManager()) {
                    try {
                        foreach (WorkerProcess wp in server.WorkerProcesses) {
                            if (wp.AppPoolName.Equals(appPoolName) && wp.State.Equals(WorkerProcessState.Running)) {
                                processId = wp.ProcessId;
                                break;
                            }
                        }

                        if (processId != 0) {
                            break;
                        }
                    }
                    catch {
                    }
                }
            }

            return processId;
        }


        /// <summary>
        /// Restarts the pool that owns the process, using DefaultTimeoutMs. It falls back to the
        /// base implementation only when no worker process has this id or the lookup throws.
        /// </summary>
        public override bool StopWorkerProcess(int processId) {
            bool result = false;
            using (ServerManager server = new ServerManager()) {
                try {
                    foreach (WorkerProcess wp in server.WorkerProcesses) {
                        if (wp.ProcessId == processId) {
                            ApplicationPool appPool = server.ApplicationPools[wp.AppPoolName];

                            RestartAppPool(appPool, DefaultTimeoutMs);
                            result = true;
                            break;
                        }
                    }
                }
                catch {
                    // suppress all the exceptions here
                }
            }

            if (!result) {
                result = base.StopWorkerProcess(processId);
            }

            return result;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Stops the pool unless it is already stopping or stopped, then waits for Stopped, polling
        /// every 250 ms. It then starts the pool and waits for Started. Each wait is capped at
        /// timeout, so one call can take about twice the timeout. If Stopped is never reached,
        /// Start is skipped. Errors are logged, not rethrown.
        /// </summary>
        private void RestartAppPool(ApplicationPool appPool, int timeout) {
            ILogger logger = LoggerFactory.Get();
            try {
                if (appPool.State != ObjectState.Stopped && appPool.State != ObjectState.Stopping) {
                    appPool.Stop();
                }

                DateTime startTime = DateTime.Now;
                while (appPool.State != ObjectState.Stopped && (DateTime.Now - startTime).TotalMilliseconds < timeout) {
                    Thread.Sleep(250);
                }
            }
            catch (Exception ex) {
                logger.Write(null, ex.ToString(), LogEntryType.Error, 0, 0);
            }

            try {
                if (appPool.State == ObjectState.Stopped) {
                    appPool.Start();

                    DateTime startTime = DateTime.Now;
                    while (appPool.State != ObjectState.Started && (DateTime.Now - startTime).TotalMilliseconds < timeout) {
                        Thread.Sleep(250);
                    }
                }
            }
            catch (Exception ex) {
                logger.Write(null, ex.ToString(), LogEntryType.Error, 0, 0);
            }
        }


        /// <summary>
        /// Builds an application URL from the site's first http or https binding, or from its first
        /// binding of any kind, plus the application path. Returns empty when the site has no
        /// bindings or parsing throws.
        /// </summary>
        private string ParseApplicationUrl(Site site, Application application) {
            string result = "";

            try {
                if (site.Bindings.Count == 0) {
                    return result;
                }

                string hostName = "";
                string portNumber = "";
                string headerValue = "";
                string protocol = "";

                bool isHttpBinding = false;
                Binding binding = null;
                foreach (Binding b in site.Bindings) {
                    if (b.Protocol == "http" || b.Protocol == "https") {
                        binding = b;
                        isHttpBinding = true;
                        break;
                    }
                }

                if (!isHttpBinding) {
                    binding = site.Bindings.FirstOrDefault();
                }

                protocol = binding.Protocol;

                string[] parameters = binding.BindingInformation.Split(':');

                hostName = parameters[0];
                portNumber = parameters[1];
                headerValue = parameters.Count() > 2 ? parameters[2] : "";

                // For the binding *:80: the header is empty and the address is *, so localhost is
                // used.
                if (string.IsNullOrEmpty(headerValue)) {
                    // host name and host header are equivalent for all purposes
                    headerValue = (hostName == "*") ? "localhost" : hostName;
                }

                // If the second part of the binding information is not numeric, Convert.ToInt32
                // throws, leaving the result empty and isHttpUrl false.
                UriBuilder uri = new UriBuilder(protocol, headerValue, System.Convert.ToInt32(portNumber), application.Path);
                result = uri.ToString();

                isHttpUrl = true;
            }
            catch (System.Exception) {
                isHttpUrl = false;
            }

            return result;
        }

        #endregion

        #region IIS section

        /// <summary>
        /// Lists every application of every site; the physical path comes from the first virtual
        /// directory, or stays empty if there is none.
        /// </summary>
        public override List<AppInfo> GetAllApplications() {
            var allApps = new List<AppInfo>();

            using (ServerManager manager = new ServerManager()) {
                manager.Sites.ToList().ForEach(site => {
                    site.Applications.ToList().ForEach(app => {
                        string physicalPath = "";
                        if (app.VirtualDirectories.Count > 0 ) {
                            physicalPath = app.VirtualDirectories[0].PhysicalPath;
                        }
                        // Object initializers run in order, so Url is computed before IsHttpUrl
                        // reads the flag that ParseApplicationUrl has just set. Swapping the two
                        // would record the previous application's flag.
                        AppInfo appInfoItem = new AppInfo { SiteName = site.Name, Url = ParseApplicationUrl(site, app), LocalPath = physicalPath, AppPoolName = app.ApplicationPoolName, IsHttpUrl = isHttpUrl };
                        allApps.Add(appInfoItem);
                    });
                });
            }
            return allApps;
        }
        #endregion
    }
}
