/*
 * Turns target descriptions into concrete ITarget objects bound to one session. The process-id
 * overload inspects the live process to choose an info type: existing, IIS worker or new
 * application. It stamps that info with the id and the local machine, then passes it to the info
 * overload. That overload sends infos whose host equals this machine's name to GetLocalTarget,
 * which maps the exact info type to a target class. All other infos go to GetRemoteTarget.
 */
using System;
using System.Diagnostics;
using Telerik.JustTrace.Api.Session.Controller;

namespace Telerik.JustTrace.Api.Session.Targets
{
    /// <summary>
    /// Gets <see cref="ITarget"/> instance based on  <see cref="TargetInfoBase"/> 
    /// </summary>
    public partial class TargetFactory : ITargetFactory
    {
        private readonly ISession session;
       
        public TargetFactory(ISession session)
        {
            this.session = session;
        }

        public ITarget GetTarget(int processId, bool isExisting, SessionConfiguration config, ProfilerControllerService targetProvider)
        {
            // GetProcessById throws ArgumentException when no process has that id; the Process is
            // disposed once the target is built.
            using (var process = Process.GetProcessById(processId))
            {
                TargetInfoBase targetInfo = null;

                if (isExisting)
                {
                    // Existing processes get their full details from the live process; IIS and new
                    // infos start empty apart from the id and machine set below.
                    targetInfo = LocalTargetInfoEnumerator.CreateTargetInfo(process);
                }
                else if (LocalIISTarget.IsWorkerProcess(process.ProcessName))
                {
                    targetInfo = new IISLocalTargetInfo();
                }
                else
                {
                    targetInfo = new NewTargetInfo();
                }

                targetInfo.ProcessId = processId;
                // Setting the local machine makes the next overload take the local branch.
                targetInfo.Machine = MachineInfo.LocalMachine;

                return this.GetTarget(targetInfo, config, targetProvider);
            }
        }

        public ITarget GetTarget(TargetInfoBase targetInfo, SessionConfiguration config, ProfilerControllerService targetProvider)
        {
            // Host is compared case-sensitively with Environment.MachineName.
            ITarget newTarget = targetInfo.Machine.Host == Environment.MachineName ? this.GetLocalTarget(targetInfo, config, targetProvider) : GetRemoteTarget(targetInfo, config, targetProvider);

            return newTarget;
        }

		private ITarget GetLocalTarget(TargetInfoBase targetInfo, SessionConfiguration config, ProfilerControllerService targetProvider)
        {
            ITarget newTarget = null;

            // The exact runtime type is compared, so a subclass of a listed info type falls
            // through to the ArgumentException.
            var type = targetInfo.GetType();

            if (type == typeof(WindowsStoreAppTargetInfo))
            {
                newTarget = new WindowsStoreAppTarget(this.session, targetInfo as WindowsStoreAppTargetInfo, config, targetProvider);
            }
            else if (type == typeof(NewTargetInfo))
            {
                // New-application, IIS and DevFabric targets are built without the controller
                // service; the other three get it.
                newTarget = new LocalNewApplicationTarget(this.session, targetInfo as NewTargetInfo, config);
            }
            else if (type == typeof(ExistingTargetInfo))
            {				
                newTarget = new LocalExistingApplicationTarget(this.session, targetInfo as ExistingTargetInfo, config, targetProvider);
            }
            else if (type == typeof(WindowsServiceTargetInfo))
            {
                newTarget = new LocalWindowsServiceTarget(this.session, targetInfo as WindowsServiceTargetInfo, config, targetProvider);
            }
            else if (type == typeof(IISLocalTargetInfo))
            {
                newTarget = new LocalIISTarget(this.session, targetInfo as IISLocalTargetInfo, config);
            }
            else if (type == typeof(DevFabricTargetInfo))
            {
                newTarget = new LocalDevFabricTarget(this.session, targetInfo as DevFabricTargetInfo, config);
            }
            else
            {
                throw new ArgumentException(string.Format("Unsupported target type {0}", type.ToString()), "targetInfo");
            }

            return newTarget;
        }
    }
}
