/*
 * Sends enable, disable and induce-GC commands to the workstation profiler command server over a
 * named-pipe WCF client, using the endpoint address kept by the base class. Each of these three
 * commands builds a fresh binding and client, makes one call, disposes the client and returns the
 * server's integer result. Any exception is logged and turned into a return value of 1. Snapshot
 * requests throw NotSupportedException, and process termination returns -1 without contacting the
 * server.
 */
using System;
using System.ServiceModel;
using Telerik.JustTrace.Api.WCFCommandService;
using Telerik.JustTrace.Util;

namespace Telerik.JustTrace.Api.Session.Controller
{
	/// <summary>
	/// Workstation profiler controller.
	/// </summary>
	/// <remarks>
	/// Used by workstation profiler and workstation profiler command server.
	/// </remarks>
	public class WorkstationProfilerController : ProfilerController
	{
		/// <summary>
		/// Instantiates an instance of type WorkstationProfilerController.
		/// </summary>
		/// <param name="serverAddress"></param>
		internal WorkstationProfilerController(Uri serverAddress)
			: base(serverAddress)
		{
		}

		/// <summary>
		/// Enables the workstation profiler.
		/// </summary>
		/// <returns></returns>
		public override int EnableProfiler()
		{
			ILogger logger = LoggerFactory.Get();

			try
			{
				// A new binding and client are created on every call, so no connection state is
				// kept between commands.
				NetNamedPipeBinding binding = BindingFactory.CreateBinding();

				using (WorkstationProfilerCommandServerClient client = new WorkstationProfilerCommandServerClient(binding, ServerAddress))
				{
					return client.EnableWorkstationProfiler();
				}
			}
			catch (Exception ex)
			{
				logger.Write(null, ex.ToString(), LogEntryType.Error, 0, 0);
				// Failures are returned as 1 instead of being thrown, so callers must check the
				// return value to notice them.
				return 1;
			}
		}

		/// <summary>
		/// Disables the workstation profiler.
		/// </summary>
		/// <returns></returns>
		public override int DisableProfiler()
		{
			ILogger logger = LoggerFactory.Get();

			try
			{
				NetNamedPipeBinding binding = BindingFactory.CreateBinding();

				using (WorkstationProfilerCommandServerClient client = new WorkstationProfilerCommandServerClient(binding, ServerAddress))
				{
					return client.DisableWorkstationProfiler();
				}
			}
			catch (Exception ex)
			{
				logger.Write(null, ex.ToString(), LogEntryType.Error, 0, 0);
				return 1;
			}
		}

		public override int GetSnapshot(bool isTerminateProfilee)
		{
			// Unlike the other commands, this one throws instead of returning a result code.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Forces a garbage collection.
		/// </summary>
		/// <returns></returns>
		public override int InduceGC()
		{
			ILogger logger = LoggerFactory.Get();

			try
			{
				NetNamedPipeBinding binding = BindingFactory.CreateBinding();

				using (WorkstationProfilerCommandServerClient client = new WorkstationProfilerCommandServerClient(binding, ServerAddress))
				{
					return client.InduceGCWorkstationProfiler();
				}
			}
			catch (Exception ex)
			{
				logger.Write(null, ex.ToString(), LogEntryType.Error, 0, 0);
				return 1;
			}
		}

		protected override string ProfilerEventPrefix
		{
			get { return "WorkstationProfilerCommandServer"; }
		}


		public override int TerminateProcess()
		{
			// Returns -1 without any server call, which differs from the 1 used for caught
			// failures.
			return -1;
		}
	}
}
