namespace Telerik.JustTrace.Api.Data.SavedSession
{
	using System;
	using Ionic.Zip;
	using Ionic.Zlib;
	using System.IO;
	using System.Linq;
	using Telerik.JustTrace.Api.Data.FileSnapshot;
	using Telerik.JustTrace.Api.Session;
	using Telerik.JustTrace.Api.Session.Profilers;
	using System.Collections.Generic;
	using Telerik.JustTrace.Api.Session.Targets;
	using Telerik.JustTrace.Api.Utilities;
	using System.Xml;
	using System.Text;
	using Telerik.JustTrace.Util;
	/// <summary>
	/// 
	/// Static helper class for saved sessions.
	/// 
	/// </summary>
	public static class SavedSessionUtility
	{
		private static readonly object syncObject = new object();

		private static readonly CompressionLevel CompressionLevel = CompressionLevel.BestSpeed;

		/// <summary>
		/// Counts saves between AddSessionTask and RemoveSessionTask; only changed under
		/// syncObject.
		/// </summary>
		private static int snapshotInProgressCount = 0;

		private static void AddSessionTask()
		{
			lock (syncObject)
			{
				snapshotInProgressCount++;
			}
		}

		private static void RemoveSessionTask()
		{
			lock (syncObject)
			{
				snapshotInProgressCount--;
			}
		}

		/// <summary>
		/// 
		/// Gets the session filename.
		/// 
		/// </summary>
		/// <param name="session"></param>
		/// <param name="target"></param>
		/// <returns></returns>
		public static string GetSessionFilename(ISession session, ITarget target)
		{
			ISessionInfo sessionInfo = session.GetSessionInfo();
			string filename = null;
			char[] invalidChars = Path.GetInvalidFileNameChars();
			// A null title becomes empty so the character check below does not fail.
			string titleName = target.TitleName ?? string.Empty;

			// The process name, start time and id alone form the name when the title holds a
			// character not allowed in a file name or merely repeats the process name, so the
			// title is never sanitised, only dropped.
			if (invalidChars.Intersect(titleName).Count() > 0 || StringComparer.InvariantCulture.Equals(target.ProcessName, target.TitleName))
			{
				// The time is formatted with dashes instead of colons so it stays valid in a file
				// name, and the milliseconds plus process id keep names for the same process
				// distinct, for example "app 2020-01-02 03-04-05-006 1234.jtt".
				filename = string.Format("{0} {1} {2}.{3}",
					target.ProcessName,
					sessionInfo.StartTime.ToString("yyyy-MM-dd HH-mm-ss-fff"),
					target.ProcessId,
					GetSessionExtension(sessionInfo.ProfilerGuid));
			}
			else
			{
				filename = string.Format("{0} {1} {2} {3}.{4}",
					target.ProcessName,
					target.TitleName,
					sessionInfo.StartTime.ToString("yyyy-MM-dd HH-mm-ss-fff"),
					target.ProcessId,
					GetSessionExtension(sessionInfo.ProfilerGuid));
			}

			return filename;
		}

		/// <summary>
		/// 
		/// Gets the extension of this session (for .NET performance profiler is a one for
		/// tracing sessions, one for memory sessions and on for sampling sessions). An
		/// exception is thrown if profiler type is not supported.
		/// 
		/// </summary>
		/// <param name="profilerGuid"></param>
		/// <returns></returns>
		public static string GetSessionExtension(Guid profilerGuid)
		{
			string extension;

			if (profilerGuid == ProfilerFactory.MemoryProfilerGuid)
			{
				extension = "jtm";
			}
			else if (profilerGuid == ProfilerFactory.SamplingProfilerGuid)
			{
				extension = "jts";
			}
			else if (profilerGuid == ProfilerFactory.TracingProfilerGuid)
			{
				extension = "jtt";
			}
			else
			{
				// Any profiler other than memory, sampling or tracing is rejected here, so
				// GetSessionFilename throws for it as well.
				throw new Exception(string.Format("Invalid profiler type: '{0}'", profilerGuid));
			}

			return extension;
		}

		/// <summary>
		/// 
		/// Saves given session.
		/// 
		/// </summary>
		/// <param name="snapshotDirectory"></param>
		/// <param name="session"></param>
		/// <returns></returns>
		public static SaveSessionWorker SaveSession(string snapshotDirectory, ISession session)
		{
			SaveSessionWorker worker = null;
			Guid profilerGuid = session.Config.ProfilerGuid;

			// Only tracing and sampling sessions get a worker; memory and any other profiler
			// return null, so callers must check before calling Start.
			if (profilerGuid == ProfilerFactory.TracingProfilerGuid || profilerGuid == ProfilerFactory.SamplingProfilerGuid)
			{
				worker = new SavePerformanceSessionWorker(snapshotDirectory, session);
			}

			return worker;
		}

		/// <summary>
		/// 
		/// Loads a session from a saved session file.
		/// 
		/// </summary>
		/// <param name="session"></param>
		/// <param name="workingFolder"></param>
		/// <param name="zipFileName"></param>
		public static void LoadSession(ProfilerSessionBase session, string workingFolder, string zipFileName)
		{
			// The archive is unpacked into a fixed "temp" folder under the working folder, so an
			// existing folder there can collide with the move below.
			string tempFolder = Path.Combine(workingFolder, "temp");
			PackageUtils.UnzipPackage(zipFileName, tempFolder);
			session.Config.WorkingDirectory = workingFolder;
			session.ReadFromXml(Path.Combine(tempFolder, "session.xml"), workingFolder);
			// The unpacked data is moved into the working directory of the last target, which
			// exists only after ReadFromXml has populated the targets; it assumes at least one
			// target.
			Directory.Move(tempFolder, ((IEnumerable<ProfiledTarget>)session.TargetProcesses).Last().ProcessWorkingDir);
		}

		/// <summary>
		/// 
		/// Base class for saving sessions.
		/// 
		/// </summary>
		public abstract class SaveSessionWorker
		{
			/// <summary>
			/// 
			/// A lock object.
			/// 
			/// </summary>
			private readonly object lockHolder = new object();

			/// <summary>
			/// 
			/// Workspace for saving a session.
			/// 
			/// </summary>
			private readonly string saveDirectory;

			/// <summary>
			/// 
			/// Session being saved.
			/// 
			/// </summary>
			private readonly ISession session;

			/// <summary>
			/// 
			/// Reference to Action<> that will be invoked for each SaveSessionWorker
			/// implementation that derived from this class.
			/// 
			/// </summary>
			private Action action;

			/// <summary>
			/// 
			/// An object that holds information about current state of asynchronous operation.
			/// 
			/// </summary>
			private IAsyncResult asyncResult;

			/// <summary>
			/// 
			/// Holds store data exception.
			/// 
			/// </summary>
			protected Exception ex;

			/// <summary>
			/// 
			/// Saved session list.
			/// 
			/// </summary>
			protected List<string> filenames = new List<string>();

			/// <summary>
			/// 
			/// Instantiates a new instance of this type.
			/// 
			/// </summary>
			/// <param name="saveDirectory"></param>
			/// <param name="session"></param>
			protected SaveSessionWorker(string saveDirectory, ISession session)
			{
				this.saveDirectory = saveDirectory;
				this.session = session;
			}

			/// <summary>
			/// 
			/// Occurs when the session write is started.
			/// 
			/// </summary>
			public event EventHandler<SessionSavedEventArgs> Started;

			/// <summary>
			/// 
			/// Occurs when the session write is completed.
			/// 
			/// </summary>
			public event EventHandler<SessionSavedEventArgs> Completed;

			/// <summary>
			/// 
			/// Gets the directory where the session will be saved.
			/// 
			/// </summary>
			public string SaveDirectory
			{
				get { return saveDirectory; }
			}

			/// <summary>
			/// 
			/// Gets the session being saved.
			/// 
			/// </summary>
			public ISession Session
			{
				get { return session; }
			}

			/// <summary>
			/// 
			/// Gets a value that determines whether the current background thread has
			/// finished execution or not.
			/// 
			/// </summary>
			public virtual bool IsCompleted
			{
				get
				{
					lock (lockHolder)
					{
						// Reports false until Start has been called.
						return asyncResult != null ? asyncResult.IsCompleted : false;
					}
				}
			}

			/// <summary>
			/// 
			/// Spawns the background thread.
			/// 
			/// </summary>
			public virtual void Start()
			{
				lock (lockHolder)
				{
					// Start runs the work at most once per worker; later calls do nothing because
					// action stays set.
					if (action == null)
					{
						action = new Action(DoWork);
						// The delegate runs on a thread pool thread and OnWorkCompleted is called
						// there when DoWork returns, including after a caught exception.
						asyncResult = action.BeginInvoke(new AsyncCallback(OnWorkCompleted), null);
					}
				}
			}

			/// <summary>
			/// 
			/// This is the worker method for this type.
			/// 
			/// </summary>
			protected abstract void DoWork();

			/// <summary>
			/// 
			/// Base method invoked at the end of DoWork() method. This kicks off the
			/// derived class code.
			/// 
			/// </summary>
			/// <param name="result"></param>
			protected abstract void OnWorkCompleted(IAsyncResult result);

			/// <summary>
			/// 
			/// Raises the Started event.
			/// 
			/// </summary>
			/// <param name="args"></param>
			protected virtual void OnStarted(SessionSavedEventArgs args)
			{
				EventHandler<SessionSavedEventArgs> handler = Started;
				if (handler != null)
				{
					handler(this, args);
				}
			}

			/// <summary>
			/// 
			/// Raises the Completed event.
			/// 
			/// </summary>
			/// <param name="args"></param>
			protected virtual void OnCompleted(SessionSavedEventArgs args)
			{
				EventHandler<SessionSavedEventArgs> handler = Completed;
				if (handler != null)
				{
					handler(this, args);
				}
			}
		}

		/// <summary>
		/// 
		/// Sampling/tracing session save.
		/// 
		/// </summary>
		private class SavePerformanceSessionWorker : SaveSessionWorker
		{
			internal SavePerformanceSessionWorker(string saveDirectory, ISession session)
				: base(saveDirectory, session)
			{
			}

			protected override void OnWorkCompleted(IAsyncResult result)
			{
				// Every DoWork call, even one that failed, ends up here, matching the
				// AddSessionTask made at its start.
				RemoveSessionTask();
				// The filenames list holds only archives written before any failure, and ex is
				// null on success.
				OnCompleted(new SessionSavedEventArgs(filenames, ex));
			}

			protected override void DoWork()
			{
				ILogger logger = LoggerFactory.Get();

				try
				{
					// Counted outside the lock so a pending save is visible while another save
					// holds syncObject.
					AddSessionTask();
					OnStarted(new SessionSavedEventArgs(filenames, null));

					// Saves are serialised across all workers, since they share this lock with the
					// counter.
					lock (syncObject)
					{
						DoWorkHelper();
					}
				}
				catch (Exception exception)
				{
					logger.Write(null, exception.ToString(), LogEntryType.Error, 0, 0);
					// The exception is stored rather than rethrown so it reaches the Completed
					// event.
					ex = exception;
				}
			}

			private void DoWorkHelper()
			{
				foreach (ProfiledTarget profiledTarget in (IEnumerable<ProfiledTarget>)Session.TargetProcesses)
				{
					// Combine with a single argument returns the path unchanged.
					string workingDir = Path.Combine(profiledTarget.ProcessWorkingDir);
					string zipFileName = Path.Combine(SaveDirectory, GetSessionFilename(Session, profiledTarget.Target));

					using (FileStream sessionStream = File.Create(Path.Combine(workingDir, "session.xml")))
					{
						// The session XML is written as UTF-16 bytes.
						byte[] bytes = Encoding.Unicode.GetBytes(Session.GetAsXml(profiledTarget.Target));
						sessionStream.Write(bytes, 0, bytes.Length);
					}

					using (FileStream schemaStream = File.Create(Path.Combine(workingDir, "schema.v2.xml")))
					{
						XmlWriter writer = XmlWriter.Create(schemaStream);
						CompatibilitySchemaSet schemaSet = CompatibilitySchemaSet.CreateFromTypesInCurrentAppDomain();
						schemaSet.Serialize(writer);
					}

					using (ZipFile zip = new ZipFile(zipFileName))
					{
						zip.CompressionLevel = CompressionLevel;
						// A 512 KB buffer for writing the archive.
						zip.BufferSize = 524288;
						// The whole working directory, including the two XML files just written,
						// goes to the archive root.
						zip.AddDirectory(workingDir, "/");
						// A threshold of -1 turns off parallel deflate in DotNetZip.
						zip.ParallelDeflateThreshold = -1L;
						zip.Save();
					}

					filenames.Add(zipFileName);
				}
			}
		}
	}
}
