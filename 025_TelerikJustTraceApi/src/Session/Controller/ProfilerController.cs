using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Telerik.JustTrace.Util;
using Telerik.JustTrace.Api.WCFCommandService;

namespace Telerik.JustTrace.Api.Session.Controller
{
	/// <summary>
	/// Profiler controller abstract class.
	/// </summary>
	/// <remarks>
	/// Calls to profile controls are mechanism for communicating with
	/// profiler manager service in profilee.
	/// </remarks>
	public abstract class ProfilerController : IController
	{
		/// <summary>
		/// Instantiates an instance of type ProfilerController.
		/// </summary>
		/// <param name="serverAddress"></param>
		protected ProfilerController(Uri serverAddress)
		{
			// The address carries no extra headers.
			ServerAddress = new EndpointAddress(serverAddress, new AddressHeader[0]);
		}

		/// <summary>
		/// Gets the address of the command server.
		/// </summary>
		public EndpointAddress ServerAddress
		{
			get;
			private set;
		}

		/// <summary>
		/// Enables profiler for this controller.
		/// </summary>
		/// <returns></returns>
		public abstract int EnableProfiler();

		/// <summary>
		/// Disables profiler for this controller.
		/// </summary>
		/// <returns></returns>
		public abstract int DisableProfiler();

		/// <summary>
		/// Causes profiling information for this profilee to be flushed.
		/// </summary>
		/// <returns></returns>
		public abstract int GetSnapshot(bool isTerminateProfilee);

		/// <summary>
		/// Causes GC in all profilees.
		/// </summary>
		/// <returns></returns>
		public abstract int InduceGC();

		/// <summary>
		/// Terminates a process that hosts this controller.
		/// </summary>
		/// <returns></returns>
		public abstract int TerminateProcess();

		/// <summary>
		/// Gets the prefix used when logging events.
		/// </summary>
		protected abstract string ProfilerEventPrefix { get; }
	}
}
