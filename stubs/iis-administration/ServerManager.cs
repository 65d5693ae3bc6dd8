// Stand-in for IIS administration (Microsoft.Web.Administration): the members the profiler API calls.
// No IIS is installed here, so a ServerManager sees no pools, sites or worker processes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Web.Administration {
	public enum ObjectState { Starting, Started, Stopping, Stopped, Unknown }

	public enum WorkerProcessState { Starting, Running, Stopping, Unknown }

	public enum ProcessModelIdentityType { LocalSystem, LocalService, NetworkService, SpecificUser, ApplicationPoolIdentity }

	public class NamedCollection<T> : List<T> {
		readonly Func<T, string> nameOf;
		internal NamedCollection(Func<T, string> nameOf) { this.nameOf = nameOf; }
		public T this[string name] {
			get { return this.FirstOrDefault(x => string.Equals(nameOf(x), name, StringComparison.OrdinalIgnoreCase)); }
		}
	}

	public sealed class ServerManager : IDisposable {
		public ServerManager() {
			ApplicationPools = new NamedCollection<ApplicationPool>(p => p.Name);
			Sites = new NamedCollection<Site>(s => s.Name);
			WorkerProcesses = new List<WorkerProcess>();
		}
		public NamedCollection<ApplicationPool> ApplicationPools { get; private set; }
		public NamedCollection<Site> Sites { get; private set; }
		public List<WorkerProcess> WorkerProcesses { get; private set; }
		/// <summary>
		/// Dispose does nothing here; in the library it releases the configuration that the manager
		/// has loaded.
		/// </summary>
		public void Dispose() { }
	}

	public class ProcessModel {
		public ProcessModelIdentityType IdentityType { get; set; }
		public string UserName { get; set; }
	}

	public class ApplicationPool {
		public ApplicationPool() { ProcessModel = new ProcessModel(); WorkerProcesses = new List<WorkerProcess>(); State = ObjectState.Started; }
		public string Name { get; set; }
		public ProcessModel ProcessModel { get; private set; }
		public ObjectState State { get; private set; }
		public List<WorkerProcess> WorkerProcesses { get; private set; }
		/// <summary>
		/// Start and Stop here only set State and return it, and no worker process is touched; in
		/// IIS they ask the server to start or stop the pool.
		/// </summary>
		public ObjectState Start() { return State = ObjectState.Started; }
		public ObjectState Stop() { return State = ObjectState.Stopped; }
	}

	public class Site {
		public Site() { Applications = new List<Application>(); Bindings = new List<Binding>(); }
		public string Name { get; set; }
		public List<Application> Applications { get; private set; }
		public List<Binding> Bindings { get; private set; }
	}

	public class Application {
		public Application() { VirtualDirectories = new List<VirtualDirectory>(); }
		public string ApplicationPoolName { get; set; }
		public string Path { get; set; }
		public List<VirtualDirectory> VirtualDirectories { get; private set; }
	}

	public class VirtualDirectory {
		public string PhysicalPath { get; set; }
	}

	public class Binding {
		public string BindingInformation { get; set; }
		public string Host { get; set; }
		public string Protocol { get; set; }
	}

	public class WorkerProcess {
		public string AppPoolName { get; set; }
		public int ProcessId { get; set; }
		public WorkerProcessState State { get; set; }
	}
}
